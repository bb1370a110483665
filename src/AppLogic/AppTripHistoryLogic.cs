/*
 * Saves one trip-history record: callers fill Props, call Save, and can call Clear to start a
 * fresh record.
 */
using Obtevan.AppData;
using Obtevan.AppModel;

namespace Obtevan.AppLogic;

public class AppTripHistoryLogic
{
    AppTripHistoryData Data = new();
    public AppTripHistoryModel Props = new AppTripHistoryModel();

    public AppTripHistoryLogic()
    {
    }
    public void Clear()
    {
        Props = new AppTripHistoryModel();        
    }

    
    /// <summary>
    /// Returns the data layer's string, or the exception message after also logging it over HTTP.
    /// </summary>
    public async Task<string> Save()
    {
        string Response;
        try
        {            
            Response = await Data.Save(Props);            
        }
        catch (Exception exc)
        {
            Response = exc.Message;
            AppModel.Gbl.LogErrorHttp("AppTripHistoryLogic.Save:" + exc.Message);
        }
        return Response;
    }
}
