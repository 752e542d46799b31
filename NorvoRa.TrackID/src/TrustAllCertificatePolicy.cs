/*
 * Certificate policy that accepts a server certificate only when the reported problem code is
 * zero.
 */
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Runtime.InteropServices;

class TrustAllCertificatePolicy: ICertificatePolicy
{
   public TrustAllCertificatePolicy ()
   {
   }

   [return: MarshalAs (UnmanagedType.U1)]
   public virtual bool CheckValidationResult (ServicePoint sp, X509Certificate cert, WebRequest req, int problem)
   {
      bool retval = problem == 0;
      return retval;
   }

}
