/*
 * Holds the audit database address, login and name and builds connection strings from them. The
 * password is kept as set and decrypted on each read through machine-scope Windows data
 * protection. If Base64 decoding or decryption fails, the stored text is used unchanged, so a
 * plain password still works.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Cognex.CNSM.Service.Models
{
    public class AuditServiceDatabaseConfig
    {
        private static readonly byte[] s_additionalEntropy = { 0, 0, 0, 0, 0, 0 };

        /// <summary>
        /// Raw value as set: either Base64 of protected bytes or plain text.
        /// </summary>
        private string _password;

        public string IP { get; set; }
        public string Port { get; set; }
        public string User { get; set; }
        public string Password
        {
            get
            {
                return Unprotect(_password);
            }
            set
            {
                _password = value;
            }
        }

        public string Name { get; set; }

        public string ToDatabaseConnectionString()
        {
            // Both builders read Password, so they embed the decrypted value; server and port are
            // joined by a comma.
            return "Server=" + IP + "," + Port + ";Database=" + Name + ";User Id=" + User + ";Password=" + Password + ";";
        }

        public string ToServerConnectionString()
        {
            return "Server=" + IP + "," + Port + ";User Id=" + User + ";Password=" + Password + ";";
        }

        /// <summary>
        /// Callers must check for null: a CryptographicException is written to the console and
        /// swallowed.
        /// </summary>
        public static byte[] Protect(byte[] data)
        {
            try
            {
                // Encrypt the data using DataProtectionScope.LocalMachine. The result can be decrypted
                //  only on the same machine.
                return ProtectedData.Protect(data, s_additionalEntropy, DataProtectionScope.LocalMachine);
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("Data was not encrypted. An error occurred.");
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        public static byte[] Unprotect(byte[] data)
        {
            try
            {
                //Decrypt the data using DataProtectionScope.LocalMachine.
                return ProtectedData.Unprotect(data, s_additionalEntropy, DataProtectionScope.LocalMachine);
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("Data was not decrypted. An error occurred.");
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        public static string Unprotect(string password)
        {
            if (password == null) return null;

            // Pads with '=' up to the next multiple of 4 so Base64 with stripped padding still
            // parses: length 10 becomes 12, length 8 stays 8.
            var data = password.PadRight(password.Length / 4 * 4 + (password.Length % 4 == 0
                ? 0
                : 4), '=');
            // Decoded bytes never outnumber the characters, so a buffer of data.Length bytes
            // always suffices.
            var result = new Span<byte>(new byte[data.Length]);

            if (Convert.TryFromBase64String(data, result, out int length))
            {
                var decoded = Unprotect(result.Slice(0, length).ToArray());

                // A decryption failure also gives back the stored text, as invalid Base64 does.
                if (decoded == null) return password;

                return Encoding.Unicode.GetString(decoded);
            }

            // If the input is not valid Base64 data, return the original string.
            return password;
        }
    }
}
