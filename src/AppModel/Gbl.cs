/*
 * Process-wide state and helpers: the signed-in user, fee parameters, trip cancel types, price
 * formats and the AES key. LoadFees and LoadTripCancelTypes pull data from the server, save it
 * through the data classes, then read the stored copy into the static properties. Errors go
 * through LogErrorHttp, which posts with a token that GetCurToken builds by encrypting the user's
 * credentials with the day of year.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace Obtevan.AppModel;

public static class Gbl
{    
    public static INotificationManagerService notificationManager { get; set; }

    public static AppUserModel User { get; set; } = new();
    public static AppData.AppUserData UserData { get; set; } = new();    

    public static List<AppTripCancelTypeModel> TripCancelTypes { get; set; } = new();

    public static string AppTokenSalt { get; set; } = "$2a$09$PlaceholderSaltValue00";
    public static string CryptoKey = "YOUR-32-CHAR-CRYPTO-KEY-HERE-XXX";
    public static string StatusForStreet { get; set; } = "BUSY,ONROAD";
    public static string StatusForOff { get; set; } = "NONE,WAITING,REJECTED,BUSY";

    public static AppFeesModel FeeParams { get; set; } = new();
    private static AppData.AppFeesData FeesData = new();
    private static AppData.AppTripCancelTypeData TripCancelTypeData = new();

    /// <summary>
    /// Decimal places for prices. LoadFees sets it to 2 or 0, and 0 makes AppTripLogic round prices
    /// up to hundreds.
    /// </summary>
    public static int DecPre { get; set; } = 2;
    public static string FmtKmMin { get; set; } = "##0.0";
    public static string FmtPrice { get; set; } = "###,##0.#0";
        
    /// <summary>
    /// This is async void, so callers such as TaxiMeter.Set continue before the new FeeParams are
    /// in place.
    /// </summary>
    public static async void LoadFees()
    {        
        try
        {            
            bool sw = await HttpGetFees();
            // FeeParams are always read from local storage, whether or not the fetch saved new
            // values.
            FeeParams = await FeesData.Read();
            // Without a fresh fetch, the stored company factor, discount and holiday flag are
            // replaced by neutral values: factor 1, no discount and no holiday.
            if (!sw)
            {
                FeeParams.FeeCompanyFactor = 1;
                FeeParams.FeeDiscountX100 = 0;
                FeeParams.HoliDayToday = false;
            }

            if (FeeParams.FmtCents)
            {
                DecPre = 2;
                FmtPrice = "###,##0.#0";
            }
            else
            {
                DecPre = 0;
                FmtPrice = "###,##0";
            }

            await Task.Run(() =>
            {
                return true;
            });
        }
        catch (Exception exc)
        {
            LogErrorHttp("LoadFees:" + exc.Message);
        }
    }

    public static async void LoadTripCancelTypes()
    {
        try
        {
            bool sw = await HttpGetTripCancelType();
            // The list is reloaded from storage only when HttpGetTripCancelType reports success.
            if (sw) { TripCancelTypes = await TripCancelTypeData.Read(); }

            await Task.Run(() =>
            {
                return true;
            });
        }
        catch (Exception exc)
        {
            LogErrorHttp("LoadTripCancelTypes:" + exc.Message);
        }
    }    
    
    public static async void LogErrorFile(string Msg)
    {
        try
        {
            // Each call appends one line to ObtevanLog.txt in the app data folder, creating the
            // file if needed. Any failure is silently dropped.
            string filename = Path.Combine(FileSystem.Current.AppDataDirectory, "ObtevanLog.txt");
            using (FileStream outputStream = new FileStream(filename, FileMode.Append))
            {
                using (StreamWriter streamWriter = new StreamWriter(outputStream))
                {
                    await streamWriter.WriteLineAsync(Msg);

                    await Task.Run(() =>
                    {
                        return true;
                    });
                }
            }
        }
        catch (Exception exc)
        {
        }
    }

    /// <summary>
    /// Posts the message with the current token to Driver/LogError and swallows every failure, so
    /// logging never throws back into the catch blocks that call it.
    /// </summary>
    public static async void LogErrorHttp(string Msg)
    {
        try
        {
            string vToken = await GetCurToken();
            var vPars = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("Token", vToken), new KeyValuePair<string, string>("Message", Msg) });            
            await AppServices.HttpHelper.HttpPostRequest("Driver/LogError", vPars);
            await Task.Run(() =>
            {
                return true;
            });
        }
        catch (Exception exc)
        {
        }
    }

    private static async Task<bool> HttpGetTripCancelType()
    {
        // sw starts true and is cleared only by a non-numeric save reply. An exception before or
        // during the loop therefore still reports success.
        bool sw = true;
        try
        {
            AppData.AppTripCancelTypeData typesD = new ();
            List<AppTripCancelTypeModel> types = new ();

            DateTime fec = DateTime.Now;
            // BCrypt with a fixed salt is deterministic, so this value stays the same all day and
            // changes with the calendar date.
            string cadPass = "#YOUR_TOKEN_SECRET@" + fec.ToString("yyyy-MM-dd") + "#";
            cadPass = BCrypt.Net.BCrypt.HashPassword(cadPass, AppTokenSalt);

            HttpContent pars = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("pToken", cadPass) });
            string resul = await AppServices.HttpHelper.HttpPostRequest("Types/GetTripCancelTypes", pars);

            types = (List<AppTripCancelTypeModel>)AppServices.JsonHelper.GetObjectByPath(types, resul, "Types");

            foreach (AppTripCancelTypeModel typ in types)
            {
                string resp = await typesD.Save(typ);
                if (!AppLibs.AppMod.IsNumeric(resp)) { sw = false; }
            }
        }
        catch (Exception exc)
        {            
            LogErrorHttp("HttpGetTripCancelType:" + exc.Message);
        }
        return sw;
    }

    private static async Task<bool> HttpGetFees()
    {
        // sw becomes true only when the local save returns an integer string, as IsNumeric checks.
        bool sw = false;
        try
        {
            AppData.AppFeesData parsD = new ();
            AppFeesModel pars = new ();
            
            DateTime fec = DateTime.Now;
            string cadPass = "#YOUR_TOKEN_SECRET@" + fec.ToString("yyyy-MM-dd") + "#";
            cadPass = BCrypt.Net.BCrypt.HashPassword(cadPass, AppTokenSalt);

            HttpContent dat = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("pDriver", User.Id.ToString()),
                new KeyValuePair<string, string>("pToken", cadPass)                
            });
            string resul = await AppServices.HttpHelper.HttpPostRequest("Fees/GetFeesParams", dat);
            pars = (AppFeesModel)AppServices.JsonHelper.GetObjectByPath(pars, resul, "Params");
            string resp = await parsD.Save(pars);
            if (AppLibs.AppMod.IsNumeric(resp)) { sw = true; }
        }
        catch (Exception exc)
        {
            LogErrorHttp("HttpGetFees:" + exc.Message);
        }
        return sw;
    }

    // CryptoKey debe tener 32 caracteres
    # pragma warning disable CA1416
    public static string EncryptString(string plainInput)
    {
        byte[] encryptedBytes;
        byte[] iv = new byte[16];

        using (Aes aes = Aes.Create())
        {
            // The key is the UTF-8 bytes of CryptoKey. AES accepts only 16, 24 or 32 bytes, so any
            // other length throws here, and EncryptString has no catch.
            aes.Key = Encoding.UTF8.GetBytes(CryptoKey);
            aes.IV = iv;

            var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    using (var sw = new StreamWriter(cs)) { sw.Write(plainInput); }
                    // ms is read only after the StreamWriter is disposed. Disposing it flushes the
                    // writer and the CryptoStream's final padded block into ms.
                    encryptedBytes = ms.ToArray();
                }
            }
        }
        return Convert.ToBase64String(encryptedBytes);
    }

    /// <summary>
    /// Returns the input unchanged when it isn't Base64 or doesn't decrypt, so callers get the
    /// ciphertext back instead of an error.
    /// </summary>
    public static string DecryptString(string cipherText)
    {
        try
        {
            byte[] iv = new byte[16];            
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(CryptoKey);
                aes.IV = iv;
                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (var ms = new MemoryStream(buffer))
                {
                    using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        using (var sr = new StreamReader(cs))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
        }
        catch (Exception exc)
        {
            return cipherText;
        }
    }
    # pragma warning restore CA1416

    public static async Task<string> GetCurToken()
    {
        try
        {
            // User is reloaded from local storage only when a user id is already set.
            if (User.Id > 0) { User = await UserData.Read(); }
            var DayOfYear = DateTime.Now.DayOfYear;
            // The plaintext is email;password;dayOfYear, ending ";32" on the 32nd day, so the
            // token changes daily.
            return EncryptString("" + User.Email + ";" + User.Password + ";" + DayOfYear + "");
        }
        catch (Exception exc)
        {
            // No token: the server refuses the call
            return "";
        }
    }

    public static bool IsValidEmail(string email)
    {
        bool sw = false;
        try
        {
            email = email.Trim();
            var addr = new System.Net.Mail.MailAddress(email);
            if (addr.Address == email) { sw = true; }
        }
        catch
        {
        }
        return sw;
    }

    public static bool IsInternetOn()
    {
        bool Response = false;
        try
        {
            // Only full Internet access counts; constrained or local-only access returns false.
            if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                Response = true;
            }
        }
        catch (Exception exc)
        {
        }
        return Response;
    }

    public static bool IsNumber(object p)
    {
        try
        {
            bool Response = false;
            // Uses Visual Basic's IsNumeric on the text form, a broader test than
            // AppMod.IsNumeric. A null p throws inside and gives false.
            if (Microsoft.VisualBasic.Information.IsNumeric(p.ToString())) { Response = true; }
            return Response;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Rounds up to a whole number, then up to the next multiple of ceiling: 12,345.2 with 100
    /// gives 12,346, then 123.46 rounds up to 124, giving 12,400. A zero ceiling, or a result
    /// beyond the int range, throws and returns 0.
    /// </summary>
    public static decimal RoundCeiling(decimal number, int ceiling)
    {
        decimal Response = 0;
        try
        {
            number = Math.Ceiling(number);
            Response = (int)(Math.Ceiling(number / ceiling) * ceiling);
        }
        catch (Exception exc)
        {
        }
        return Response;
    }

    /// <summary>
    /// The replacements are case-sensitive, so only uppercase street words shorten: "CALLE 10"
    /// becomes "CL. 10". A null input comes back as null.
    /// </summary>
    public static string FixAddressShort(string pAdd)
    {
        string resp = pAdd;
        try
        {
            resp = resp.Replace("CARRERA", "KRA.");
            resp = resp.Replace("CALLE", "CL.");
            resp = resp.Replace("AVENIDA", "AV.");
            resp = resp.Replace("DIAGONAL", "DIAG.");
            resp = resp.Replace("TRANSVERSAL", "TRANS.");
        }
        catch (Exception exc)
        {
            Console.WriteLine(exc.Message);
        }
        return resp;
    }           

}
