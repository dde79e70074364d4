using System;
using DevExpress.UserSkins;

namespace SkinExample
{
    /// <summary>
    /// Prints the skin's name pair, as a skin registration reads it.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var skin = new WTVS2013LightSkin();
            Console.WriteLine(string.Join(Environment.NewLine, skin.SkinInfo1));
        }
    }
}
