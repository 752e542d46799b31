/*
 * Declares native entry points from the C runtime, Win32 threads, an AAC decoder and an MP4
 * reader, and adds managed helpers that native structs call back into. Several helpers keep a
 * GCHandle value in the first 32-bit slot of a struct: EngineRootConstruct allocates an empty
 * handle, EngineRootAssign and EngineRootGet set and read its FingerprintEngine target, and the
 * Destroy helpers free it and zero the slot, so Construct comes first and Destroy last.
 * RaiseAnalyzeStateCallback follows such a slot to fire the engine's event. The remaining helpers
 * edit structs at fixed byte offsets, or wrap fread and fseek around a FILE pointer passed as
 * user_data.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal class Module
{
   /// <summary>
   /// Every extern in this class carries these attributes. PreserveSig hands the native return
   /// value back unchanged rather than turning it into an exception, and
   /// SuppressUnmanagedCodeSecurity skips the permission stack walk on each call.
   /// </summary>
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int memcmp (void* p0, void* p1, uint p2);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern uint fread (void* p0, uint p1, uint p2, _iobuf* p3);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern void* memmove (void* p0, void* p1, uint p2);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int fseek (_iobuf* p0, int p1, int p2);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern sbyte* NeAACDecGetErrorMessage (byte p0);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern void* NeAACDecDecode (void* p0, NeAACDecFrameInfo* p1, byte* p2, uint p3);
   /// <summary>
   /// The @ prefix lets the keyword new serve as a method name. The Delete helpers below release
   /// memory through the matching delete.
   /// </summary>
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern void* @new (uint p0);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern void delete (void* p0);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int fclose (_iobuf* p0);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern void NeAACDecClose (void* p0);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern void free (void* p0);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int NeAACDecInit (void* p0, byte* p1, uint p2, uint* p3, byte* p4);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern byte NeAACDecSetConfiguration (void* p0, NeAACDecConfiguration* p1);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern NeAACDecConfiguration* NeAACDecGetCurrentConfiguration (void* p0);
   /// <summary>
   /// Returns the decoder handle that the NeAACDec calls with a void* first argument expect;
   /// NeAACDecClose releases it.
   /// </summary>
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern void* NeAACDecOpen ();
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern void* malloc (uint p0);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int ftell (_iobuf* p0);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern _iobuf* fopen (sbyte* p0, sbyte* p1);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern sbyte NeAACDecAudioSpecificConfig (byte* p0, uint p1, mp4AudioSpecificConfig* p2);
   /// <summary>
   /// The mp4ff calls take the void** handle returned by mp4ff_open_read as their first argument,
   /// and mp4ff_close ends its use.
   /// </summary>
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int mp4ff_get_decoder_config (void** p0, int p1, byte** p2, uint* p3);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int mp4ff_total_tracks (void** p0);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int mp4ff_read_sample (void** p0, int p1, int p2, byte** p3, uint* p4);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int mp4ff_get_sample_duration (void** p0, int p1, int p2);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int mp4ff_num_samples (void** p0, int p1);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int mp4ff_time_scale (void** p0, int p1);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern sbyte NeAACDecInit2 (void* p0, byte* p1, uint p2, uint* p3, byte* p4);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern void mp4ff_close (void** p0);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern void** mp4ff_open_read (mp4ff_callback_t* p0);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SpecialName, SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern FingerprintThread* FingerprintThreadConstruct (FingerprintThread* p0, AnalyzeStateCallback* p1, FingerprintResult* p2);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern void FingerprintThreadDestroy (FingerprintThread* p0);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern sbyte* _strdup (sbyte* p0);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int TerminateThread (void* p0, uint p1);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int GetExitCodeThread (void* p0, uint* p1);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern int write_wav_header (_iobuf* p0, int p1, int p2, int p3);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern uint FingerprintThreadRun (FingerprintThread* p0, void* p1);
   [MethodImplAttribute (MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute]
    unsafe public static extern void FingerprintThreadCleanup (FingerprintThread* p0);
    /// <summary>
    /// Turns the int in the callback's first slot back into a GCHandle and raises the engine's
    /// AnalyzeStateChanged on the calling thread. The handle must still be allocated and must point
    /// at a FingerprintEngine: a null target throws NullReferenceException, and a target of another
    /// type throws InvalidCastException.
    /// </summary>
    unsafe public static void RaiseAnalyzeStateCallback (AnalyzeStateCallback* callback)
    {
        System.IntPtr handlePtr;
        handlePtr = default(System.IntPtr );
        handlePtr = new System.IntPtr ((int)(*(int*)callback));
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle) handlePtr;
        ((NorvoRa.TrackID.FingerprintEngine) handle.Target).raise_AnalyzeStateChanged();
    }
    /// <summary>
    /// Allocates a GCHandle with a null target, stores its value as an int in the first slot of
    /// root, and returns root. Every call allocates a new handle, so each call must be matched by
    /// one EngineRootDestroy.
    /// </summary>
    [SpecialName]
    unsafe public static EngineRoot* EngineRootConstruct (EngineRoot* root)
    {
        System.Runtime.InteropServices.GCHandle handle;
        System.Runtime.InteropServices.GCHandle allocated = System.Runtime.InteropServices.GCHandle.Alloc(null);
        handle = allocated;
        System.IntPtr  handlePtr = (System.IntPtr) handle;
        *(int*)root = (int)handlePtr.ToInt32();
        return root;
    }
    /// <summary>
    /// Frees the handle in root, so it no longer keeps its target alive, then writes 0 there. Any
    /// later Destroy, Assign or Get on this root converts 0 to a GCHandle, which throws
    /// InvalidOperationException.
    /// </summary>
    unsafe public static void EngineRootDestroy (EngineRoot* root)
    {
        System.Runtime.InteropServices.GCHandle handle;
        System.IntPtr handlePtr;
        handlePtr = default(System.IntPtr );
        handlePtr = new System.IntPtr ((int)(*(int*)root));
        handle = (System.Runtime.InteropServices.GCHandle) handlePtr;
        System.Runtime.InteropServices.GCHandle  toFree = handle;
        toFree.Free();
        *(int*)root = (int)0;
    }
    /// <summary>
    /// Retargets the existing handle instead of allocating a new one. The slot's value is
    /// unchanged, and engine stays reachable until the handle is freed.
    /// </summary>
    unsafe public static EngineRoot* EngineRootAssign (EngineRoot* root, NorvoRa.TrackID.FingerprintEngine engine)
    {
        System.IntPtr handlePtr;
        handlePtr = default(System.IntPtr );
        handlePtr = new System.IntPtr ((int)(*(int*)root));
        System.Runtime.InteropServices.GCHandle  handle = (System.Runtime.InteropServices.GCHandle) handlePtr;
        handle.Target = engine;
        return root;
    }
    /// <summary>
    /// Yields null until EngineRootAssign has run, because the handle was allocated empty.
    /// </summary>
    unsafe public static NorvoRa.TrackID.FingerprintEngine EngineRootGet (EngineRoot* root)
    {
        System.IntPtr handlePtr;
        handlePtr = default(System.IntPtr );
        handlePtr = new System.IntPtr ((int)(*(int*)root));
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle) handlePtr;
        return (NorvoRa.TrackID.FingerprintEngine) handle.Target;
    }
    /// <summary>
    /// Adds bytes to the int at offset 8, stores bytes at offset 4, and subtracts bytes from the
    /// int at offset 0. Example: with 100 at offset 0 and 20 at offset 8, advancing by 30 gives 70
    /// and 50, with 30 at offset 4. Nothing bounds bytes, so the field at offset 0 can go negative.
    /// </summary>
    unsafe public static void advance_buffer (aac_buffer* b, int bytes)
    {
        *(int*)((int)b + 8) =  *(int*)((int)b + 8) + bytes;
        *(int*)((int)b + 4) = bytes;
        *(int*)b =  *(int*)b - bytes;
    }
    unsafe public static uint read_callback (void* user_data, void* buffer, uint length)
    {
        // With an item size of 1, fread's count equals the bytes read, which is below length at
        // end of file or on error.
        return fread(buffer, 1, length, (_iobuf*)user_data);
    }
    unsafe public static uint seek_callback (void* user_data, ulong  position)
    {
        // Origin 0 is SEEK_SET, so position is absolute. The position is narrowed to int, and
        // fseek's result (0 on success) is returned as uint.
        return (uint)fseek((_iobuf*)user_data, (int)position, 0);
    }
    /// <summary>
    /// Frees the callback's GCHandle, then passes the memory to delete only when bit 0 of flags is
    /// set. Flags 1 releases the storage, while flags 0 leaves it to the caller. Returns callback
    /// in both cases.
    /// </summary>
    unsafe public static void* AnalyzeStateCallbackDelete (AnalyzeStateCallback* callback, uint flags)
    {
        AnalyzeStateCallbackDestroy(callback);
        if ((flags & 1) != 0)
        {
            delete((void*)callback);
        }

        return (void*)callback;
    }
    /// <summary>
    /// Follows the same pattern: FingerprintThreadDestroy runs first, and delete follows only for
    /// an odd flags value.
    /// </summary>
    unsafe public static void* FingerprintThreadDelete (FingerprintThread* thread, uint flags)
    {
        FingerprintThreadDestroy(thread);
        if ((flags & 1) != 0)
        {
            delete((void*)thread);
        }

        return (void*)thread;
    }
    /// <summary>
    /// Frees the handle in the callback's first slot and zeroes it, so a repeat call throws
    /// InvalidOperationException.
    /// </summary>
    unsafe public static void AnalyzeStateCallbackDestroy (AnalyzeStateCallback* callback)
    {
        System.Runtime.InteropServices.GCHandle handle;
        System.IntPtr handlePtr;
        handlePtr = default(System.IntPtr );
        handlePtr = new System.IntPtr((int)(*(int*)callback));
        handle = (System.Runtime.InteropServices.GCHandle) handlePtr;
        System.Runtime.InteropServices.GCHandle  toFree = handle;
        toFree.Free();
        *(int*)callback = (int)0;
    }
    /// <summary>
    /// Uses the Win32 handle kept at offset 12. The exit code is written into offset 28, and the
    /// thread is terminated with exit code 4294967295 only when that code is 259 and bForceKill is
    /// true. The handle field is zeroed afterwards, so a repeat call goes straight to the return.
    /// Because the code is read before termination, a forced stop still returns 259. With no
    /// handle, the value already at offset 28 is returned.
    /// </summary>
    unsafe public static uint ThreadStop (CThread* thread, [MarshalAs (UnmanagedType.U1)] bool bForceKill)
    {
        CThread* pExitCode;
        uint hThread = (uint) *(int*)((int)thread + 12);
        if (hThread != (uint) 0)
        {
            pExitCode = (CThread*)((int)thread + 28);
            GetExitCodeThread((void*)hThread, (uint*)pExitCode);
            if (*(int*)pExitCode == 259 && bForceKill)
            {
                TerminateThread((void*) *(int*)((int)thread + 12), 4294967295);
            }

            *(int*)((int)thread + 12) = (int)0;
        }

        return (uint) *(int*)((int)thread + 28);
    }
    /// <summary>
    /// Returns the exit-code slot at offset 28 that ThreadStop fills. It starts nothing and ignores
    /// its second argument.
    /// </summary>
    unsafe public static uint ThreadRun (CThread* thread, void* __unnamed000)
    {
        return (uint) *(int*)((int)thread + 28);
    }
    unsafe public static void ThreadBegin (CThread* thread)
    {

    }
    unsafe public static void ThreadEnd (CThread* thread)
    {

    }
}
