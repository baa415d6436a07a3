// Stands in for ExcelForUnity's URLParams: the content notation of config rows as JSON: (a=1,b=x) an object,
// [(...),(...)] a list, values nest, numbers become numbers, anything else a string.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace ExcelForUnity
{
    public static class URLParams
    {
        public static JToken Convert(string content)
        {
            int i = 0;
            return Value(content, ref i);
        }

        static JToken Value(string s, ref int i)
        {
            Skip(s, ref i);
            if (s[i] == '(' || s[i] == '[')
            {
                bool isObject = s[i] == '(';
                JContainer c = isObject ? new JObject() : new JArray();
                for (i++, Skip(s, ref i); s[i] != (isObject ? ')' : ']'); Skip(s, ref i))
                {
                    if (isObject)
                    {
                        int eq = s.IndexOf('=', i);
                        var key = s[i..eq].Trim();
                        i = eq + 1;
                        c.Add(new JProperty(key, Value(s, ref i)));
                    }
                    else
                        c.Add(Value(s, ref i));
                    Skip(s, ref i);
                    if (s[i] == ',') i++;
                }
                i++;
                return c;
            }
            int start = i;
            while (i < s.Length && ",)]".IndexOf(s[i]) < 0) i++;
            var text = s[start..i].Trim();
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            return text;
        }

        static void Skip(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }
    }
}
