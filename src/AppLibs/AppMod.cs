using Newtonsoft.Json;
using System.Reflection;

namespace Obtevan.AppLibs;

public static class AppMod
{

    public static bool IsNumeric(string abc)
    {
        bool response = false;
        try
        {
            long lon = 0;
            response = long.TryParse(abc, out lon);
        }
        catch (Exception se)
        {
        }
        return response;
    }

    public static async Task<object> JsonToClass(string strJson, Type mType)
    {
        object result = null;
        try
        {
            object obj = JsonConvert.DeserializeObject(strJson, mType);
            result = obj;            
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


    public static void CopyObjectProperties(Object pObjSrc, Object pObjDest)
    {
        try
        {
            Object srcObj = pObjSrc;
            PropertyInfo[] arrayPIDriver = srcObj.GetType().GetProperties();
            Object destObj = pObjDest;
            PropertyInfo[] arrayPIClient = destObj.GetType().GetProperties();
            foreach (PropertyInfo piD in arrayPIDriver)
            {
                foreach (PropertyInfo piC in arrayPIClient)
                {
                    if (piD.Name == piC.Name && piD.PropertyType.Name == piC.PropertyType.Name)
                    {
                        try
                        {
                            piC.SetValue(destObj, piD.GetValue(srcObj, null), null);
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

    public static long TickToSeconds(long pSecs)
    {
        long resp = 0;
        try
        {            
            resp = (pSecs * 10000000);
        }
        catch (Exception exc)
        {
            Console.WriteLine(exc.Message);
        }
        return resp;
    }


}
