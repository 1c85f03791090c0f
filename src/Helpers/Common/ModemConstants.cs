namespace RenbeTor.Helpers.Common
{
    /// <summary>
    /// Modem constants
    /// </summary>
    public static class ModemConstants
    {
        /// <summary>
        /// Enter
        /// </summary>
        public const char Enter = '\r';

        /// <summary>
        /// EndSendMessage
        /// </summary>
        public const char EndSendMessage = (char)26;

        /// <summary>
        /// Модемна проверка
        /// </summary>
        public const string ModemCheck = "AT";

        /// <summary>
        /// Потвърждение за валидна команда
        /// </summary>
        public const string OKMessage = "OK";

        /// <summary>
        /// Потвърждение за нчало на обаждане
        /// </summary>
        public const string RSSIMessage = "RSSI";

        /// <summary>
        /// Клиента вика, потвърждение за регистриране на номер
        /// </summary>
        public const string CLIPMessage = "CLIP";

        /// <summary>
        /// Клиента прие обаждането
        /// </summary>
        public const string CONNMessage = "CONN";

        /// <summary>
        /// Клиента прекрати обаждането
        /// </summary>
        public const string CENDMessage = "CEND";

        /// <summary>
        /// Потвърждение за скрит номер
        /// </summary>
        public const string PrivateNumber = "Private Number";

        /// <summary>
        /// Команда за приемане на обаждане
        /// </summary>
        public const string AcceptCommand = "ATA";

        /// <summary>
        /// Команда за прекъсване на обаждане
        /// </summary>
        public const string RejectCommand = "AT+CHUP";

        /// <summary>
        /// Команда за включване на гласова активация
        /// </summary>
        public const string VoiceActivationCommand = "AT^CVOICE=0";

        /// <summary>
        /// Команда за задаване на аудио режим
        /// </summary>
        public const string SetVoiceModeCommand = "AT^DDSETEX=2";

        /// <summary>
        /// Команда, включваща GSM портовете
        /// </summary>
        public const string SetPhoneFunctionality = "AT+CFUN=1";

        /// <summary>
        /// Команда, включваща потвърждение за RING
        /// </summary>
        public const string TurnOnResponceCommand = "AT+CLIP=1";

        /// <summary>
        /// Команда, задаваща силата на говорителя
        /// </summary>
        public const string SetSpeakerVolumeCommand = "AT+CLVL=5";

        /// <summary>
        /// Command for setting error type
        /// </summary>
        public const string SetErrorType = "AT+CMEE=2";

        /// <summary>
        /// Command for setting echo on port
        /// </summary>
        public const string SetEcho = "ATE0";

        /// <summary>
        /// Command for getting dongle model
        /// </summary>
        public const string GetDongleModel = "AT+CGMM";

        /// <summary>
        /// Command for getting dongle IMSI number
        /// </summary>
        public const string GetSimIMSINumber = "AT+CIMI";

        /// <summary>
        /// Command for sim pin status
        /// </summary>
        public const string PinStatus = "AT^CPIN";

        /// <summary>
        /// Command for getting sim card code status
        /// </summary>
        public const string GetCardStatus = "AT^CARDLOCK";

        /// <summary>
        /// Message for incomming call
        /// </summary>
        public const string RINGMessage = "RING";

        /// <summary>
        /// Start modem to send message
        /// </summary>
        public const string BeginSendMessage = "AT+CMGF=1";

        /// <summary>
        /// Stop modem
        /// </summary>
        public const string StopSendMessage = "AT+CMGF=0";

        /// <summary>
        /// Message format for sending number
        /// </summary>
        public const string MessageNumber = "AT+CMGS=\"{0}\"";

        /// <summary>
        /// Port BaudRate Number
        /// </summary>
        public const int PortBaudRate = 9600;
    }
}
