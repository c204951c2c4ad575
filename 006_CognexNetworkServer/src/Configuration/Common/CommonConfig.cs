/*
 * Provides the shared data folder path: the machine's common application data folder followed by
 * the company name and then the product name.
 */
namespace Cognex.NetworkServer.Configuration.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public static class CommonConfig
    {
        public const string Company = "Cognex";
        public const string Product = "Cognex Network Server";
        
        public static string RootFolder
        {
            get
            {
                string result = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                IEnumerable<string> allFolders = new List<string>
                {
                    result,
                    Company,
                    Product
                };

                // Folds left, giving Combine(Combine(root, "Cognex"), "Cognex Network Server");
                // the path is rebuilt on every read and is never cached.
                return allFolders.Aggregate((a, b) => Path.Combine(a, b));
            }
        }
    }
}
