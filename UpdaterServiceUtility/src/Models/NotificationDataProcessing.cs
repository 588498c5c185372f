/*
 * Packs notification UI settings into one command-line argument and unpacks them again. The fields
 * are serialized to JSON, the UTF-8 bytes are Base64-encoded, and decoding reverses these steps.
 * Both directions swallow exceptions and report failure with a sentinel instead: null when
 * decoding and an empty string when encoding. Callers must check the result rather than catch.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using UpdaterServiceUtility.Models;

namespace UpdaterServiceUtility.Models
{
    public class NotificationData
    {
        public string Title;
        public string Message;
        public string ButtonText;
        public ButtonAction ButtonAction;
        public bool IsUpdateInstallInProgress;
        public bool AnyUpdateFailed;
    }
}

namespace UpdaterServiceUtility.ProcessLaunch
{
    public static class NotificationDataProcessing
    {
        /// <summary>
        /// Method to Extract the notification UI data from the command line argument
        /// </summary>
        /// <param name="argument"></param>
        /// <returns>extracted notification data, returns null if extraction fails.</returns>
        public static NotificationData DecodeNotificationData(string argument)
        {
            if (string.IsNullOrWhiteSpace(argument))
            {
                return null;
            }

            try
            {
                // Invalid Base64 and malformed JSON both throw here, land in the catch below and
                // yield null.
                var decodedString = Encoding.UTF8.GetString(Convert.FromBase64String(argument));
                return JsonConvert.DeserializeObject<NotificationData>(decodedString);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Method to Encode the notification data from parameters received.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="buttonText"></param>
        /// <returns></returns>
        public static string EncodeNotificationData(string title, string message, string buttonText, ButtonAction buttonAction, bool isUpdateInstallInProgress, bool anyUpdateFailed)
        {
            // A blank title, message or button text makes encoding return an empty string; the
            // button action and the two flags are not checked.
            if (string.IsNullOrWhiteSpace(title) ||
                string.IsNullOrWhiteSpace(message) ||
                string.IsNullOrWhiteSpace(buttonText))
                return string.Empty;
            try
            {
                var notificationData = new NotificationData
                {
                    Title = title,
                    Message = message,
                    ButtonText = buttonText,
                    ButtonAction = buttonAction,
                    IsUpdateInstallInProgress = isUpdateInstallInProgress,
                    AnyUpdateFailed = anyUpdateFailed
                };
                // The JSON text becomes UTF-8 bytes and then one Base64 string, which has no
                // spaces or quotes, so it stays a single argument and DecodeNotificationData can
                // restore the same fields.
                var serializedData = JsonConvert.SerializeObject(notificationData);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(serializedData));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
