/*
 * Converts rung type numbers to names and back through PlcConstants.rungTypeDictionary; an unknown
 * number gives null, and an unknown name gives 0.
 */
using System;
using System.Linq;

using PLCSim.Utils;

namespace PLCSim.ViewModels
{
    public static class RungTypeStringTranslator
    {
        public static string TranslateIntToString(int translateSrc)
        {
            return PlcConstants.rungTypeDictionary.GetValueOrDefault(translateSrc);
        }
        public static int TranslateStringToInt(string translateSrc)
        {
            return PlcConstants.rungTypeDictionary.FirstOrDefault(x => x.Value.Equals(translateSrc)).Key;
        }
    }

}
