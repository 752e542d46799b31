// Stand-in for the lost native fingerprinter of NorvoRa.TrackID: the native result,
// callback and thread types that FingerprintEngine holds pointers to. It does not decode audio:
// the print is the SHA-1 of the file's content, and the length comes from the bit rate of the
// file's first MPEG audio frame header where it has one (128 kbit/s otherwise).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

// {char* print; int lengthMS}, as the native engine filled it
public unsafe struct FingerprintResult
{
    public sbyte* print;
    public int lengthMS;
}

// The native callback object; FingerprintEngine raises its event itself here
public struct AnalyzeStateCallback
{
}

public unsafe struct FingerprintThread
{
    private FingerprintResult* result;

    private static readonly int[] Mpeg1Layer3Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };

    public static FingerprintThread* Construct(FingerprintResult* result)
    {
        var thread = (FingerprintThread*)Marshal.AllocHGlobal(sizeof(FingerprintThread));
        thread->result = result;
        result->print = null;
        result->lengthMS = 0;
        return thread;
    }

    // Prints the file into the result; a file that can't be read leaves no print
    public static void Run(FingerprintThread* thread, string fileName)
    {
        Cleanup(thread);
        byte[] content;
        try
        {
            content = File.ReadAllBytes(fileName);
        }
        catch (Exception)
        {
            return;
        }
        byte[] hash;
        using (var sha1 = SHA1.Create())
            hash = sha1.ComputeHash(content);
        var print = new StringBuilder();
        foreach (byte b in hash)
            print.Append(b.ToString("x2"));
        int kbps = 128;
        for (int i = 0; i + 2 < content.Length; i++)
        {
            // frame sync, MPEG-1 layer III
            if (content[i] == 0xFF && (content[i + 1] & 0xFE) == 0xFA)
            {
                if (Mpeg1Layer3Kbps[content[i + 2] >> 4] > 0)
                    kbps = Mpeg1Layer3Kbps[content[i + 2] >> 4];
                break;
            }
        }
        thread->result->print = (sbyte*)Marshal.StringToHGlobalAnsi(print.ToString());
        thread->result->lengthMS = (int)Math.Max(1, (long)content.Length * 8 / kbps);
    }

    // Frees the print buffer
    public static void Cleanup(FingerprintThread* thread)
    {
        if (thread->result->print != null)
            Marshal.FreeHGlobal((IntPtr)thread->result->print);
        thread->result->print = null;
        thread->result->lengthMS = 0;
    }
}
