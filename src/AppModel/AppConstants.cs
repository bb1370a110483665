/*
 * Holds the string constants the app uses as enumerations: socket event tags, driver and trip
 * status names, sound file names and trip source codes. These are const strings rather than enum
 * types, so values compare as ordinary text.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;


namespace Obtevan.AppModel;
    public static class AppEventEnum
    {
        /// <summary>
        /// Each tag is its name inside square brackets.
        /// </summary>
        public const string ACK = "[ACK]";
        public const string LOGIN = "[LOGIN]";
        public const string GPS = "[GPS]";
        public const string MSG = "[MSG]";
        public const string MSGACK = "[MSGACK]";
        public const string STATUS = "[STATUS]";
        public const string VIEWTRIP = "[VIEWTRIP]";
        public const string ACKTRIP = "[ACKTRIP]";
        public const string CANCELTRIP = "[CANCELTRIP]";
    } 
    public static class AppStatusEnum
    {
        /// <summary>
        /// Driver states. Names such as ONFRONT and ONROUTE also appear in TripStatusEnum, so a
        /// status string alone does not show which set it belongs to.
        /// </summary>
        public const string NONE = "NONE";
        public const string PENDING = "PENDING";
        public const string WAITING = "WAITING";
        public const string ONACCEPT = "ONACCEPT";
        public const string REJECTED = "REJECTED";
        public const string ONPICKUP = "ONPICKUP";
        public const string ONFRONT = "ONFRONT";
        public const string ONSTOP = "ONSTOP";
        public const string ONROUTE = "ONROUTE";
        public const string ONDONE = "ONDONE";
        public const string FINISH = "FINISH";
        public const string BUSY = "BUSY";
        public const string ONROAD = "ONROAD";
    public const string CANCEL = "CANCEL";
    public const string CANCELLED = "CANCELLED";

}
    public static class ButtonsSoundsEnum
    {
        /// <summary>
        /// Values are audio file names, not display text.
        /// </summary>
        public const string Click = "click_typewriter.wav";
        public const string NotiService = "dingdong_airplane.wav";
        public const string AcceptService = "click_accept.wav";
        public const string CancelService = "slotmachine_alert.wav";
        public const string NotiOnfront = "notienfrente.wav";
        public const string NotiOnroute = "notionroute.wav";
        public const string NotiOndone = "notiondone.wav";
        public const string NotiWaiting = "notiwaiting.wav";

    }
    public static class TripSourceEnum
    {
        public const string APP = "APP";
        public const string WEB = "WEB";
        public const string WS = "WS";
        public const string CC = "CC";
        public const string OUT = "OUT";
    }
    public static class TripStatusEnum
    {
        /// <summary>
        /// Trip states. Compared with AppStatusEnum, this set adds EDITING, BOOKED and DISPATCHED
        /// and lacks NONE, WAITING, ONACCEPT, BUSY and ONROAD.
        /// </summary>
        public const string EDITING = "EDITING"; 
        public const string BOOKED = "BOOKED";
        public const string PENDING = "PENDING";
        public const string DISPATCHED = "DISPATCHED";
        public const string REJECTED = "REJECTED";
        public const string ONFRONT = "ONFRONT";
        public const string ONPICKUP = "ONPICKUP";
        public const string ONROUTE = "ONROUTE";
        public const string ONSTOP = "ONSTOP";
        public const string ONDONE = "ONDONE";
        public const string FINISH = "FINISH";
        public const string CANCEL = "CANCEL";
        public const string CANCELLED = "CANCELLED";
 
    }
