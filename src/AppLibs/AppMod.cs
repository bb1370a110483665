/*
 * Integer checks, JSON conversion through Newtonsoft, reflection-based property copying and
 * seconds-to-ticks conversion. Each helper catches its own exceptions and returns a fallback
 * instead of throwing: false, null, an error string, an untouched destination or zero.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Obtevan.AppLibs;

public static class AppMod
{

    /// <summary>
    /// True only for integer text that fits a long: "42" passes, while "4.2" and null fail.
    /// </summary>
    public static bool IsNumeric(string text)
    {
        bool response = false;
        try
        {
            response = long.TryParse(text, out _);
        }
        catch (Exception se)
        {
        }
        return response;
    }

    /// <summary>
    /// Returns null after printing the error when the text is null, malformed or doesn't fit mType,
    /// so callers must null-check the cast result.
    /// </summary>
    public static async Task<object> JsonToClass(string strJson, Type mType)
    {
        object result = null;
        try
        {
            result = JsonConvert.DeserializeObject(strJson, mType);
        }
        catch (Exception exc)
        {
            Console.WriteLine("JsonToClass: " + exc.Message);

        }
        await Task.Run(() =>
        {
            return true;
        });
        return result;
    }

    /// <summary>
    /// On failure this returns an error message instead of JSON.
    /// </summary>
    public static string JsonFromClass(object obj)
    {
        try
        {
            return JsonConvert.SerializeObject(obj);

        }
        catch (Exception exc)
        {
            Console.WriteLine(exc.Message);
            return "JsonFromClass: " + exc.Message;
        }
    }


    /// <summary>
    /// Properties are matched by name and short type name. Unmatched properties stay untouched, and
    /// a failing set is printed and skipped.
    /// </summary>
    public static void CopyObjectProperties(Object pObjSrc, Object pObjDest)
    {
        try
        {
            PropertyInfo[] srcProps = pObjSrc.GetType().GetProperties();
            PropertyInfo[] destProps = pObjDest.GetType().GetProperties();
            foreach (PropertyInfo srcProp in srcProps)
            {
                foreach (PropertyInfo destProp in destProps)
                {
                    if (srcProp.Name == destProp.Name && srcProp.PropertyType.Name == destProp.PropertyType.Name)
                    {
                        try
                        {
                            destProp.SetValue(pObjDest, srcProp.GetValue(pObjSrc, null), null);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine(exc.Message);
                        }
                    }
                }
            }
        }
        catch (Exception exc)
        {
            Console.WriteLine(exc.Message);
        }
    }

    /// <summary>
    /// 60 seconds give 60 × 10,000,000 = 600,000,000 ticks.
    /// </summary>
    public static long SecondsToTicks(long pSecs)
    {
        long resp = 0;
        try
        {            
            resp = pSecs * TimeSpan.TicksPerSecond;
        }
        catch (Exception exc)
        {
            Console.WriteLine(exc.Message);
        }
        return resp;
    }


}
