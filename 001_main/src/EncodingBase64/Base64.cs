/*
 * Returns the Base64 form of the text's UTF-8 bytes; a null string makes GetBytes throw.
 */
using System;
using System.Text;

namespace QtsHttp.EncodingBase64
{
    public class Base64
    {
        public static string EncodeTo64(string str)
        {
            byte[] encbuff = Encoding.UTF8.GetBytes(str);
            string returnValue = String.Empty;
            returnValue = Convert.ToBase64String(encbuff);
            return returnValue;
        }

    }
}
