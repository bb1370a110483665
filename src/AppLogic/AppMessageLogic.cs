/*
 * Wraps AppMessageData for one message model: callers fill Props and call Save, or call Read for
 * one message or the full list. Nothing throws. Save returns the exception text, and both Read
 * methods log through Gbl.LogErrorHttp and return an empty model or list.
 */
using Obtevan.AppData;
using Obtevan.AppModel;

namespace Obtevan.AppLogic
{
    internal class AppMessageLogic
    {
        private Obtevan.AppData.AppMessageData Data = new ();
        public Obtevan.AppModel.AppMessageModel Props = new ();

        public AppMessageLogic()
        {
            Props = new Obtevan.AppModel.AppMessageModel();
        }
                
        /// <summary>
        /// Returns whatever string the data layer returns, or the exception message, so callers
        /// must interpret the text themselves.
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
            }
            return Response;
        }

        public async Task<AppMessageModel> Read(long id)
        {
            AppMessageModel obj = new();
            try
            {
                obj = await Data.Read(id);
            }
            catch (Exception exc)
            {
                AppModel.Gbl.LogErrorHttp("AppMessageLogic.Read:" + exc.Message);
            }
            return obj;
        }

        public async Task<List<AppMessageModel>> Read()
        {
            List<AppMessageModel> tbl = new();
            try
            {
                tbl = await Data.Read();
            }
            catch (Exception exc)
            {
                AppModel.Gbl.LogErrorHttp("AppMessageLogic.Read1:" + exc.Message);
            }
            return tbl;
        }
    }
}
