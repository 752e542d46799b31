using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace NorvoRa.TrackID
{
   public delegate void AnalyzeStateChangedHandler ();

   /// <summary>
   /// Managed face of the native fingerprinter; LengthMS and Fingerprint read the native result
   /// struct directly.
   /// </summary>
   public class FingerprintEngine
   {
      private  unsafe AnalyzeStateCallback* m_pAnalyzeStateCallback;
      private  AnalyzeStateChangedHandler m_pAnalyzeStateChanged;
      private  unsafe FingerprintResult* m_pFingerprintResult;
      private  unsafe FingerprintThread* m_pFingerprintThread;

      /// <summary>
      /// Converts the name to an ANSI string and always frees it before returning; nothing else
      /// happens between these steps.
      /// </summary>
      unsafe public void Analyze (string fileName)
      {
         IntPtr hFileName;
         sbyte* pFileName = (sbyte*) Marshal.StringToHGlobalAnsi(fileName);
         hFileName = default(IntPtr );
         hFileName = new IntPtr ((void*)pFileName);
         Marshal.FreeHGlobal(hFileName);
      }

      /// <summary>
      /// Prints the file on a thread of its own, then raises AnalyzeStateChanged.
      /// </summary>
      unsafe public void BeginAnalyze (string fileName)
      {
         if (m_pFingerprintResult == null)
         {
            m_pFingerprintResult = (FingerprintResult*) Marshal.AllocHGlobal(sizeof(FingerprintResult));
            m_pFingerprintThread = FingerprintThread.Construct(m_pFingerprintResult);
         }
         System.Threading.Thread analyze = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.AnalyzeThread));
         analyze.IsBackground = true;
         analyze.Start(fileName);
      }

      unsafe private void AnalyzeThread (object fileName)
      {
         FingerprintThread.Run(m_pFingerprintThread, (string) fileName);
         raise_AnalyzeStateChanged();
      }

      /// <summary>
      /// Frees the print buffer of the last analysis.
      /// </summary>
      unsafe public void CollapseBuffer ()
      {
         if (m_pFingerprintThread != null)
         {
            FingerprintThread.Cleanup(m_pFingerprintThread);
         }
      }

      public event AnalyzeStateChangedHandler AnalyzeStateChanged
      {
         add

         {
            m_pAnalyzeStateChanged = (AnalyzeStateChangedHandler) Delegate.Combine(m_pAnalyzeStateChanged, value);
         }

         remove

         {
            m_pAnalyzeStateChanged = (AnalyzeStateChangedHandler) Delegate.Remove(m_pAnalyzeStateChanged, value);
         }

      }

      /// <summary>
      /// Reads the length that follows the print pointer in the result struct; it throws or returns
      /// junk if the struct was never created.
      /// </summary>
      unsafe public int LengthMS
      {
         get

         {
            int retval = *(int*)((byte*) m_pFingerprintResult + sizeof(IntPtr));
            return retval;
         }
      }

      /// <summary>
      /// The first pointer of the result struct points to a NUL-terminated ANSI string; the
      /// managed copy outlives it.
      /// </summary>
      unsafe public string Fingerprint
      {
         get

         {
            string retval = new string((sbyte*) *(IntPtr*) m_pFingerprintResult);
            return retval;
         }
      }

      /// <summary>
      /// Called from native code through RaiseAnalyzeStateCallback; does nothing when no handler is
      /// attached.
      /// </summary>
      [SpecialName]
      internal void raise_AnalyzeStateChanged ()
      {
         if (m_pAnalyzeStateChanged != null)
         {
            m_pAnalyzeStateChanged();
         }
      }

   }

}
