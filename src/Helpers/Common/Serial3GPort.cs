/*
 * Drives a 3G USB modem over this serial port with AT commands. Each query writes the command plus
 * ModemConstants.Enter, sleeps 200 ms, then polls ReadExisting, splits the text on CRLF and scans
 * the lines for markers such as OK, READY or a reply prefix. InitializeDevice must run first,
 * because it opens the port and sends the setup commands. Model and Voice probe the modem once and
 * cache the answer in nullable fields, while Sim and CardLock send a command on every read.
 * ExecuteCommand checks a set command's value against what the modem reports for the matching
 * query before sending it.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using RenbeTor.Services;

namespace RenbeTor.Helpers.Common
{
   /// <summary>
   /// SerialPort клас за комуникация с 3G USB устройство
   /// </summary>
   public sealed class Serial3GPort : SerialPort
   {
      #region Fields
      private string[] atCommands;


      /// <summary>
      /// Null until Model is first read; after that it holds the parsed model, including the
      /// default value when parsing failed, so the modem is never asked again.
      /// </summary>
      private DeviceModel? model;
      /// <summary>
      /// Null until Voice is first read; a false result is cached just like true.
      /// </summary>
      private bool? voice;
      /// <summary>
      /// Filled by GetSimStatus from the first all-digit line of an AT+CIMI reply; it keeps its old
      /// value when no such line arrives with the OK.
      /// </summary>
      private string imsi;
      #endregion

      #region Contructors
      public Serial3GPort(string portName, int baudRate = ModemConstants.PortBaudRate) : base(portName)
      {
         this.PortName = portName;
         this.BaudRate = baudRate;
         // Both control lines are raised here, but the port is not opened; InitializeDevice opens
         // it.
         this.DtrEnable = true;
         this.RtsEnable = true;
      }
      #endregion

      #region Properties
      /// <summary>
      /// Модел на 3G USB устройство
      /// </summary>
      public DeviceModel Model
      {
         // The first read blocks on up to five AT+CGMM round trips, each at least 200 ms.
         get
         {
            if (this.model == null)
               this.model = this.GetDeviceModel();

            return (DeviceModel)this.model;
         }
      }

      /// <summary>
      /// Определя дали устройството поддържа Voice
      /// </summary>
      public bool Voice
      {
         // The first read runs GetVoice, which may send up to five query-and-set exchanges.
         get
         {
            if (this.voice == null)
               this.voice = this.GetVoice();

            return (bool)this.voice;
         }
      }

      /// <summary>
      /// Слот на SIM картата
      /// </summary>
      public SimStatus Sim
      {
         // Not cached: every read sends AT+CIMI, waits at least 200 ms and may overwrite imsi.
         get
         {
            return this.GetSimStatus();
         }
      }

      /// <summary>
      /// Дали има заключен слот за SIM карта
      /// </summary>
      public bool CardLock
      {
         // Not cached: every read sends AT^CARDLOCK? and waits at least 200 ms.
         get
         {
            return this.GetCardLock();
         }
      }
      #endregion

      #region Public Methods
      /// <summary>
      /// Иницплизиране на настройките на 3G USB устройството
      /// </summary>
      /// <returns></returns>
      public bool InitializeDevice()
      {
         try
         {
            // Open throws if the port cannot be opened; that case is caught below and returns
            // false.
            this.Open();
            // ATE0 turns echo off, so the sent command does not come back as a reply line that
            // GetCommand would match by its prefix. AT+CMEE=2 asks for verbose error text, which
            // the PIN and SIM checks look for by words.
            this.ExecuteInitializeCommand("AT");
            this.ExecuteInitializeCommand("AT+CMEE=2");
            this.ExecuteInitializeCommand("ATE0");
         }
         catch (Exception ex)
         {
            // Only a command the modem rejected five times is logged, with the port name as its
            // source; other failures, such as from Open, just return false.
            if (ex is WrongCommandException)
            {
               ErrorLogService.ErrorLog(ex.Message, ex.Source);
            }
            // Closing here means a failed setup never leaves the port open.
            this.Close();

            return false;
         }

         return true;
      }

      /// <summary>
      /// Изпълнение на команда
      /// </summary>
      /// <param name="command"></param>
      /// <returns></returns>
      private bool ExecuteCommand(string command)
      {
         // Only a bare command or one of the form NAME=integer is sent. For AT^CVOICE=0 it asks
         // AT^CVOICE=?, GetCommand strips the prefix from "^CVOICE:(0),(64000)" and ClearResponse
         // leaves "0,64000". That goes to the list branch, where 0 matches and the command is
         // sent.
         if (command.Contains("?"))
            return false;

         if (command.Contains("="))
         {
            if (command.EndsWith("="))
               return false;

            int index = command.IndexOf("=");

            string valueStr = command.Remove(0, index + 1);
            int value = 0;

            // A non-numeric value, such as a quoted string, makes the call return false without
            // anything being sent.
            if (!int.TryParse(valueStr, out value))
               return false;

            string preCommand = command.Remove(index + 1);
            string response = ClearResponse(this.GetCommand(preCommand + "?"));

            if (response.Contains("ERROR"))
               return false;

            // AT^CVOICE=?
            // ^CVOICE:(0),(64000)
            if (response.Contains("-"))
            {
               // A reply such as "(0-4)" becomes "0-4" and splits into 0 and 4.
               string[] range = response.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);

               // Излизка само една стойност. Да е равна на очакваната
               if (range.Length == 1)
               {
                  int val = 0;

                  if (!int.TryParse(range[0], out val))
                     return false;

                  if (val == value)
                     return true;
               }

               // Имаме ранг очаваме да бъде в рамките на ранга. Тогава изпълняваме командата
               else if (range.Length > 1)
               {
                  int rFrom = 0;
                  if (!int.TryParse(range[0], out rFrom))
                     return false;

                  int rTo = 0;
                  if (!int.TryParse(range[1], out rTo))
                     return false;


                  // Both bounds are inclusive, so with 0-4 a value of 4 is sent and 5 is refused.
                  if (rFrom <= value && rTo >= value)
                     return this.SetCommand(command);
               }
            }

            // очаквааме 0,1
            // AT+COPS=?
            // +COPS: (1,"A1 BG","A1 ","28001",0),(2,"M-Tel BG","M-Tel","28005",0),(1,"vodafone BG","vodafone","28005",0),(1,"A1 BG","A1 BG","28005",0),,(0-4),(0-2)
            else
            {
               // Each comma-separated entry is trimmed and compared as text with the value, so
               // "0,64000" accepts 0 or 64000 only.
               string[] values = response.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
               string val = value.ToString();

               foreach (string item in values)
               {
                  if (item.Trim() == val)
                     return this.SetCommand(command);
               }

               return false;
            }

            // Reached when a dash reply neither matched a single value nor held the value in its
            // range.
            return false;
         }
         else
            return this.SetCommand(command);
      }

      /// <summary>
      /// Задаване на команда без конкретна стойстност
      /// </summary>
      /// <param name="command"></param>
      /// <returns></returns>
      private bool SetCommand(string command)
      {
         // Returns true as soon as any reply line contains OK. The loop ends on the first empty
         // read or after five non-empty reads, so an ERROR reply, or one that arrives after a gap,
         // gives false.
         this.Write(command + ModemConstants.Enter);
         Thread.Sleep(200);

         string response = string.Empty;
         int count = 0;

         while (!string.IsNullOrEmpty(response = this.ReadExisting()) && count < 5)
         {
            string[] responses = response.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (responses.Length > 0)
               count++;

            foreach (var item in responses)
            {
               if (item.Contains("OK"))
               {
                  return true;
               }
            }
         }

         return false;
      }

      /// <summary>
      /// Проверка дали SIM картата е отключена
      /// </summary>
      /// <returns></returns>
      public SimState GetPinStatus()
      {
         // Sends AT^CPIN?. A line with READY gives Ready and one with "SIM PIN" gives SIMLock;
         // every other outcome, including no reply at all, maps to PUKLock.
         string command = string.Format("{0}?", "AT^CPIN");

         this.Write(command + ModemConstants.Enter);
         Thread.Sleep(200);

         string response = string.Empty;
         int count = 0;

         while (!string.IsNullOrEmpty(response = this.ReadExisting()) && count < 5)
         {
            string[] responses = response.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (responses.Length > 0)
               count++;

            for (int i = 0; i < responses.Length; i++)
            {
               if (responses[i].Contains("READY"))
               {
                  return SimState.Ready;
               }
               else if (responses[i].Contains("SIM PIN"))
               {
                  return SimState.SIMLock;
               }
            }
         }

         return SimState.PUKLock;
      }

      /// <summary>
      /// Проверка дали имаме заключен слот за SIM
      /// </summary>
      /// <returns></returns>
      public bool GetCardLock()
      {
         string command = string.Format("{0}?", "AT^CARDLOCK");

         this.Write(command + ModemConstants.Enter);
         Thread.Sleep(200);

         string response = string.Empty;
         int count = 0;
         string lockState = "^CARDLOCK:";

         while (!string.IsNullOrEmpty(response = this.ReadExisting()) && count < 5)
         {
            string[] responses = response.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (responses.Length > 0)
               count++;
            for (int i = 0; i < responses.Length; i++)
            {
               if (responses[i].Contains(lockState))
               {
                  // The first character after the prefix is the lock state: "^CARDLOCK:2" gives
                  // '2', which means unlocked and returns false. Any other digit returns true.
                  char stateNumber = responses[i].Replace(lockState, "").TrimStart()[0];
                  //^  CARDLOCK:2
                  //Status Values: OFF, SIM or USIM lock open
                  if (stateNumber == '2')
                     return false;

                  return true;
               }
            }
         }

         // No ^CARDLOCK line, including no reply at all, counts as locked.
         return true;
      }

      /// <summary>
      /// Въвеждане на PIN код
      /// </summary>
      /// <param name="Pin"></param>
      /// <returns></returns>
      public PinStatus SetPin(string Pin)
      {
         // The PIN is sent in quotes inside the command.
         string command = string.Format("{0}=\"{1}\"", "AT^CPIN", Pin);

         this.Write(command + ModemConstants.Enter);
         Thread.Sleep(200);

         string response = string.Empty;
         int count = 0;
         string[] responses;

         // Allows up to 10 reads here, not 5, with a 10 ms pause between them, because PIN checks
         // answer more slowly; an empty read waits for the next one.
         while (count < 10)
         {
            response = this.ReadExisting();
            responses = response.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            count++;

            for (int i = 0; i < responses.Length; i++)
            {
               // Lines are lowercased and trimmed, so OK must be a line on its own. The words
               // "incorrect" and "password" come from the verbose error text turned on by
               // AT+CMEE=2.
               string responseLower = responses[i].ToLower().Trim();

               if (responseLower == "ok")
               {
                  return PinStatus.PinOK;
               }

               else if (responseLower.Contains("incorrect") && responseLower.Contains("password"))
               {
                  return PinStatus.WrongPin;
               }
            }

            Thread.Sleep(10);
         }

         // Ten reads with neither answer end here, at least 300 ms after the write, whatever the
         // card's real state.
         return PinStatus.PinBlocked;
      }
      #endregion

      #region Private Methods
      /// <summary>
      /// Статус на слота на SIM картата
      /// </summary>
      /// <returns></returns>
      private SimStatus GetSimStatus()
      {
         // AT+CIMI answers with the IMSI line and then OK, or with an error while the card needs a
         // PIN or PUK.
         string command = "AT+CIMI";

         this.Write(command + ModemConstants.Enter);
         Thread.Sleep(200);

         string response = string.Empty;
         int count = 0;

         while (!string.IsNullOrEmpty(response = this.ReadExisting()) && count < 5)
         {
            string[] responses = response.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (responses.Length > 0)
               count++;

            for (int i = 0; i < responses.Length; i++)
            {
               if (responses[i].Contains("OK"))
               {
                  // Only lines from the same read as the OK are searched, and the first one that
                  // parses as a long is kept as the IMSI.
                  foreach (string item in responses)
                  {
                     long result = 0;
                     if (long.TryParse(item, out result))
                     {
                        this.imsi = item;
                        break;
                     }
                  }

                  return SimStatus.SimUnlock;
               }
               else if (responses[i].Contains("SIM PIN required") || responses[i].Contains("SIM PUK required"))
               {
                  return SimStatus.SimLock;
               }
            }
         }

         // No reply, or a reply with neither OK nor a PIN or PUK request, is reported as a missing
         // SIM.
         return SimStatus.SimMissing;
      }

      /// <summary>
      /// Изпълнение на команда за настройка на 3G USB устройството
      /// </summary>
      /// <param name="command"></param>
      public void ExecuteInitializeCommand(string command)
      {
         // Up to five SetCommand attempts, each at least 200 ms. Running out throws a
         // WrongCommandException whose Source is the port name, which InitializeDevice logs.
         for (int i = 0; i < 5; i++)
         {
            if (this.SetCommand(command))
            {
               return;
            }
         }

         string message = "Не поддържа командата: " + command;
         WrongCommandException ex = new WrongCommandException(message) { Source = this.PortName };
         throw ex;
      }

      /// <summary>
      /// Наподдържа ли устройството Voice
      /// </summary>
      /// <returns></returns>
      private bool GetVoice()
      {
         bool result = false;
         // Each attempt goes through ExecuteCommand, so it first asks AT^CVOICE=? and only sends
         // AT^CVOICE=0 if 0 is offered. The result is true on the first success.
         for (int i = 0; i < 5; i++)
         {
            if (result = ExecuteCommand("AT^CVOICE=0"))
               break;
         }

         return result;
      }


      /// <summary>
      /// Модел на 3G USB устройство
      /// </summary>
      /// <returns></returns>
      private DeviceModel GetDeviceModel()
      {
         string response = string.Empty;
         for (int i = 0; i < 5; i++)
         {
            // Returns the first non-empty AT+CGMM reply within 5 attempts; the modem answers with
            // the bare model name.
            if (!string.IsNullOrEmpty(response = GetCommand("AT+CGMM", true)))
               break;
         }

         DeviceModel model;
         // TryParse ignores case; when the reply names no DeviceModel member, model keeps its
         // default value, and the Model property caches that too.
         Enum.TryParse<DeviceModel>(response, true, out model);

         return model;
      }

      /// <summary>
      /// Изпълнение на команда
      /// </summary>
      /// <param name="command"></param>
      /// <returns></returns>
      private string GetCommand(string command, bool bareReply = false)
      {
         this.Write(command + ModemConstants.Enter);
         Thread.Sleep(200);

         string response = string.Empty;
         int count = 0;
         // Every "AT", "?" and "=" is removed, so "AT^CVOICE=?" is matched by the prefix
         // "^CVOICE". A matching line is returned with "^CVOICE:" cut out, giving "(0),(64000)".
         command = ClearCommand(command);

         while (!string.IsNullOrEmpty(response = this.ReadExisting()) && count < 5)
         {
            string[] responses = response.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (responses.Length > 0)
               count++;

            foreach (var item in responses)
            {
               if (item.Contains(command))
               {
                  return item.Replace((command + ":"), "");
               }
               // A bare reply is the line itself, without the closing OK.
               else if (bareReply && item.Trim() != "OK")
               {
                  return item.Trim();
               }
            }
         }

         // An empty string means nothing matched within the read limits. ExecuteCommand then finds
         // no dash and no entries, so it returns false.
         return string.Empty;
      }

      /// <summary>
      /// Пречистване на резултата от команда
      /// </summary>
      /// <param name="response"></param>
      /// <returns></returns>
      private string ClearResponse(string response)
      {
         // Removes dots and parentheses so ranges and lists can be split on "-" or ",", for
         // example "(0-4)" becomes "0-4".
         while (response.Contains("."))
         {
            response = response.Replace(".", "");
         }

         while (response.Contains("("))
         {
            response = response.Replace("(", "");
         }

         while (response.Contains(")"))
         {
            response = response.Replace(")", "");
         }

         return response;
      }

      /// <summary>
      /// Пречистване на имената на командите
      /// </summary>
      /// <param name="command"></param>
      /// <returns></returns>
      private string ClearCommand(string command)
      {
         if (command.Contains("AT"))
         {
            command = command.Replace("AT", "");
         }

         if (command.Contains("?"))
         {
            command = command.Replace("?", "");
         }

         if (command.Contains("="))
         {
            command = command.Replace("=", "");
         }

         return command;
      }
      #endregion
   }
}
