using System;
using System.Text;

namespace FlyBeeperService
{
    public static class StringExtensions
    {
        // one byte a character (ASCII), each as two upper-case hex digits
        public static string ToHex(this string str)
        {
            // ASCII turns other characters into '?'; "AB" gives "4142".
            return BitConverter.ToString(Encoding.ASCII.GetBytes(str)).Replace("-", "");
        }
    }
}
