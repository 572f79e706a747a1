/*
 * Reads a resource packed in the SuzhouBus assembly into one string; fileName needs a leading '/',
 * so "/buslines.txt" becomes "/SuzhouBus;component/buslines.txt". The using blocks dispose both
 * streams.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Resources;

namespace SuzhouBus
{
    public class ResourceStreamHelper
    {
        public static string ReadFileText(string fileName)
        {
            string fileText;

            Uri uri = new Uri(String.Format("/SuzhouBus;component{0}", fileName), UriKind.Relative);
            using (Stream generalStream = Application.GetResourceStream(uri).Stream)
            {
                using (StreamReader streamReader = new StreamReader(generalStream))
                {
                    fileText = streamReader.ReadToEnd();
                }
            }
            return fileText;
        }
    }
}
