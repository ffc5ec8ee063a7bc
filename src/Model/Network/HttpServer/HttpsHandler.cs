/*
 * Installs a ServicePointManager server certificate validation callback once, through the static
 * constructor. Certificates with no policy errors pass. When chain errors are the only problem, a
 * certificate passes if it matches an entry of a fixed list by issuer, subject and hash; anything
 * else is rejected. HttpCmd calls the empty Init method only to make that constructor run.
 */
namespace Assets.Model.Network.HttpServer
{
    using System;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Placeholder methods to get static ctor executed
    /// </summary>
    public abstract class HttpsHandler
    {
        /// <summary>
        /// Each entry pairs an issuer name and a subject name with the exact bytes GetCertHash must
        /// return; all three must match.
        /// </summary>
        private static readonly ClientCertificate[] Certificates = new[]
        {
            new ClientCertificate(@"CN=WMSvc-host-one.example", @"CN=WMSvc-host-one.example", new byte[]
            {
                0xf8, 0x6c, 0xc0, 0x82, 0x6a, 0x99, 0xe6, 0x03, 0x8a, 0xd5, 0x03, 0xe6, 0xc5, 0x86, 0xa4, 0x97, 0x07, 0xff, 0xea, 0x72
            }),
            new ClientCertificate(@"CN=workstation-two.example", @"CN=workstation-two.example", new byte[]
            {
                0x64, 0x26, 0xe8, 0x2d, 0xf6, 0x13, 0x31, 0xfd, 0xe9, 0x27, 0x1e, 0x13, 0x8b, 0x4a, 0xa3, 0x04, 0xbf, 0x40, 0x97, 0x89
            }),
            new ClientCertificate(@"CN=DevUser", @"CN=DevUser", new byte[]
            {
                0x50, 0xd1, 0x10, 0x21, 0xae, 0xb3, 0x32, 0xe9, 0x0b, 0x21, 0xfe, 0x81, 0xf1, 0x22, 0x29, 0xca, 0xfb, 0x0e, 0xb2, 0x85
            }),
            new ClientCertificate(@"CN=host-four.example", @"CN=host-four.example", new byte[]
            {
                0xa8, 0x1e, 0xbc, 0x21, 0xcd, 0x46, 0xee, 0xd4, 0xe9, 0x5a, 0xdf, 0x52, 0xba, 0x85, 0x1c, 0x32, 0xd0, 0x5e, 0xd2, 0xf1
            })
        };

        protected HttpsHandler()
        {
        }

        static HttpsHandler()
        {
            ServicePointManager.ServerCertificateValidationCallback += (o, certificate, chain, errors) =>
            {
                // A certificate that passes normal validation is accepted as is. The list only
                // matters when the chain is the sole error, so a listed certificate still has to
                // name the host it is presented for.
                if (errors == SslPolicyErrors.None)
                {
                    return true;
                }

                // SslPolicyErrors is a flag set, so a chain error combined with any other flag
                // fails this equality and is rejected.
                if (errors != SslPolicyErrors.RemoteCertificateChainErrors)
                {
                    return false;
                }

                // Entries are tried in order, and the first match accepts the certificate.
                for (int i = 0; i < Certificates.Length; i++)
                {
                    if (Certificates[i].Check(certificate))
                    {
                        return true;
                    }
                }

                return false;
            };
        }

        /// <summary>
        /// Has no body: calling it only forces the static constructor to run first.
        /// </summary>
        public static void Init()
        {
        }

        private class ClientCertificate
        {
            private readonly string _issuer;
            private readonly string _subject;
            private readonly byte[] _certHash;

            public ClientCertificate(string issuer, string subject, byte[] certHash)
            {
                _issuer = issuer;
                _subject = subject;
                _certHash = certHash;
            }

            /// <summary>
            /// Compares issuer and subject ordinally, ignoring case, then the hash length and each
            /// byte; the first difference returns false.
            /// </summary>
            public bool Check(X509Certificate cert)
            {
                if (String.Compare(cert.Issuer, _issuer, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return false;
                }

                if (String.Compare(cert.Subject, _subject, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return false;
                }

                byte[] certHash = cert.GetCertHash();

                if (certHash.Length != _certHash.Length)
                {
                    return false;
                }

                for (int i = 0; i < certHash.Length; i++)
                {
                    if (certHash[i] != _certHash[i])
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
