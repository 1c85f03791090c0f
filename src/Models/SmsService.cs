/*
 * Queues SMS texts for a 3G serial modem and sends them one at a time from a thread-pool worker.
 * Add splits each text at word boundaries into parts that leave room for a translated footer,
 * queues every part with that footer, and starts a worker only when none is running. The queue and
 * the serviceIsWorking flag are shared with the worker under the key lock. The worker sends the
 * head part through AT commands and removes it only after a send succeeds; on the first failure it
 * stops, leaving that part and the rest queued for the worker that the next Add starts.
 */
using RenbeTor.Helpers;
using RenbeTor.Helpers.Common;
using RenbeTor.Services;
using Telbebex.Framework.Core.Translation;
using System;
using System.Collections.Generic;
using System.Threading;

namespace RenbeTor.Models
{
    internal class SmsService
    {
        #region Fields

        private object key = new Object();

        Serial3GPort port;
        Queue<MessageHelper> queue;

        bool serviceIsWorking = false;

        #endregion

        #region Constructors

        public SmsService(Serial3GPort port)
        {
            this.port = port;
            queue = new Queue<MessageHelper>();
        }

        #endregion

        #region Public Methods

        public int CountWaitingMessages { get { return queue.Count; } }

        public void Add(string number, string message)
        {
            bool startService;
            lock (key)
            {
                string smsFooter = "\r\n" + Translator.GetString("strServiceMessage");

                List<string> splitMessageCollection = new List<string>();
                // The part limit is 70 minus the footer length, so with a 20-character footer the
                // text is cut for a limit of 50.
                SplitMessage(message.Trim(), splitMessageCollection, 70 - smsFooter.Length);

                foreach (string item in splitMessageCollection)
                {
                    queue.Enqueue(new MessageHelper() { Message = item + smsFooter, Number = number });
                }

                // The flag is set here, before the worker is queued, and cleared by the worker
                // under the same lock once the queue is empty.
                startService = !serviceIsWorking;
                serviceIsWorking = true;
            }

            // Only the caller that flipped the flag starts a worker; other Add calls just enqueue,
            // and the running worker drains their parts too.
            if (startService)
            {
                WaitCallback callback = new WaitCallback((obj) =>
                {
                    MessageHelper helper;
                    while (true)
                    {
                        lock (key)
                        {
                            if (queue.Count == 0)
                            {
                                serviceIsWorking = false;
                                return;
                            }

                            // Peeked, not dequeued, so a part whose send fails stays at the head;
                            // the send itself runs outside the lock so Add is not blocked
                            // meanwhile.
                            helper = queue.Peek();
                        }

                        if (SendSMS(helper.Number, helper.Message))
                        {
                            lock (key)
                            {
                                queue.Dequeue();
                            }
                            Thread.Sleep(2000);
                        }
                        else
                        {
                            // On failure the part's text and number are logged and the worker
                            // stops; successful sends are spaced 2 seconds apart.
                            ErrorLogService.ErrorLog(string.Format("{0}:\r\nСъобщение: {1}\r\nЗа номер: {2}"
                                                                   , "Грешка при изпращане на SMS"
                                                                   , helper.Message
                                                                   , helper.Number),
                                                                   "Sms Service");
                            break;
                        }
                    }
                    serviceIsWorking = false;
                });

                ThreadPool.QueueUserWorkItem(callback);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cuts at the last space, tab or punctuation found before position lenght, keeps that part
        /// trimmed and recurses on the trimmed rest. With lenght 10, "Hello world again" gives
        /// "Hello", then "world" from "world again", then "again" whole because it already fits.
        /// </summary>
        private static void SplitMessage(string t, List<string> splitMessageCollection, int lenght)
        {
            if (string.IsNullOrEmpty(t))
            {
                return;
            }

            int lastWordPosition = 0;
            for (int i = 0; i < t.Length; i++)
            {
                char symbol = t[i];

                if (symbol == ' '
                    || symbol == '\t'
                    || char.IsPunctuation(symbol))
                {
                    if (i >= lenght)
                        break;

                    lastWordPosition = i + 1;
                }
            }

            // A text that fits one part is sent whole, not cut at its last word.
            if (t.Length <= lenght)
                lastWordPosition = 0;

            splitMessageCollection.Add(lastWordPosition > 0 ? t.Substring(0, lastWordPosition).Trim() : t);

            if (lastWordPosition > 0)
            {
                SplitMessage(t.Substring(lastWordPosition, (t.Length - lastWordPosition)).Trim(),
                              splitMessageCollection,
                              lenght);
            }
        }

        /// <summary>
        /// Returns false at once when the port is closed and true once every write went through
        /// without an exception; no modem reply is read, so true does not mean the message was
        /// delivered.
        /// </summary>
        private bool SendSMS(string number, string message)
        {
            if (!port.IsOpen)
            {
                return false;
            }
            string command = String.Empty;

            try
            {
                Thread.Sleep(500);
                command = "AT" + "\r\n";
                port.WriteLine(command);

                Thread.Sleep(500);
                command = "AT+CMGF=0" + "\r\n";
                port.WriteLine(command);
                Thread.Sleep(500);
            }
            catch
            {
                return false;
            }

            try
            {
                // Separators and the plus sign are stripped, so "+12 34-567" becomes "1234567",
                // whose 7 digits give the length field "07".
                number = number.Replace("-", "").Replace(" ", "").Replace("+", "");

                number = "0100" + number.Length.ToString("X2") + "91" + EncodePhoneNumber(number);
                message = StringToUCS2(message);

                // Each UCS-2 character is four hex digits, two bytes, so "Hi" becomes "00480069"
                // and its length field is "04".
                string messageLength = ((message.Length) / 2).ToString("X2");

                message = number + "0018" + messageLength + message;

                // The AT+CMGS length is this byte count, taken before the leading "00" is added
                // below, so that prefix is not counted.
                double commandLength = (message.Length) / 2;
                command = "AT+CMGS=" + Math.Ceiling(commandLength) + "\r\n";
                port.Write(command);
                Thread.Sleep(500);

                message = "00" + message;

                command = message + ModemConstants.EndSendMessage + "\r\n";
                port.Write(command);
                Thread.Sleep(500);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Swaps each digit pair, padding an odd count with F first: "12345" becomes "12345F" and
        /// then "2143F5".
        /// </summary>
        public static string EncodePhoneNumber(string PhoneNumber)
        {
            string Result = "";
            if (PhoneNumber.Length % 2 > 0)
            {
                PhoneNumber = PhoneNumber + "F";
            }

            for (int i = 0; i < PhoneNumber.Length; i += 2)
            {
                Result = Result + PhoneNumber[i + 1].ToString() + PhoneNumber[i].ToString();
            }
            return Result.Trim();
        }

        /// <summary>
        /// UnicodeEncoding gives little-endian UTF-16, so each byte pair is swapped to big-endian
        /// before hex encoding: "A" yields bytes 41 00, swapped to 00 41, returned as "0041".
        /// </summary>
        public static string StringToUCS2(string str)
        {
            System.Text.UnicodeEncoding unicode = new System.Text.UnicodeEncoding();

            byte[] encodedBytes = unicode.GetBytes(str);

            for (int i = 0; i < encodedBytes.Length; i += 2)
            {
                byte tmp = encodedBytes[i + 1];
                encodedBytes[i + 1] = encodedBytes[i];
                encodedBytes[i] = tmp;
            }
            return BitConverter.ToString(encodedBytes).Replace("-", "");
        }

        #endregion
    }
}
