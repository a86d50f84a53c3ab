// The caller's part, as the settings app's service does it: reads lines "<command> [argument]" from standard input,
// makes the matching call on the program's own Controller (ObjectManager.GetControllerInstance()) or, for any
// other command, on SmartChargeHandler.HandleCommand for the contract "SmartCharge", and prints what comes back.
// It stays alive between lines, so the calendar's scan timer runs, and ends when the input ends.
using CalenderService;
using Canlender.Calender;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using WpfApp2.Handler;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            var controller = ObjectManager.GetControllerInstance();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Trim().Split(new[] { ' ' }, 2);
                string command = parts[0];
                string argument = parts.Length > 1 ? parts[1] : string.Empty;
                try
                {
                    switch (command)
                    {
                        case "":
                            break;
                        case "Init":
                            controller.Init();
                            Print(command, "done");
                            break;
                        case "StartCalenderScan":
                            PrintWhenDone(command, controller.StartCalenderScan(argument));
                            break;
                        case "ReStartCalenderScan":
                            PrintWhenDone(command, controller.ReStartCalenderScan(argument));
                            break;
                        case "GetCalenderLoinInfo":
                            Print(command, controller.GetCalenderLoinInfo());
                            break;
                        case "IsLogin":
                            Print(command, controller.IsLogin());
                            break;
                        case "HasToken":
                            Print(command, controller.HasToken());
                            break;
                        case "isInNormalMeeting":
                            Print(command, controller.isInNormalMeeting());
                            break;
                        case "Logout":
                            controller.Logout();
                            Print(command, "done");
                            break;
                        case "CancleGoogleLogin":
                            controller.CancleGoogleLogin();
                            Print(command, "done");
                            break;
                        case "ShowGoogleMsgBox":
                            Print(command, controller.ShowGoogleMsgBox());
                            break;
                        default:
                            Print(command, JsonConvert.SerializeObject(SmartChargeHandler.HandleCommand(command, argument)));
                            break;
                    }
                }
                catch (Exception e)
                {
                    Print(command, "failed: " + e.GetType().Name + ": " + e.Message);
                }
            }
        }

        private static void PrintWhenDone(string command, Task<CalenderResponse> task)
        {
            task.ContinueWith(t => Print(command, t.IsFaulted
                ? "failed: " + t.Exception.GetBaseException().Message
                : $"State={t.Result.State} Ui={t.Result.Ui}"));
        }

        private static void Print(string command, object result)
        {
            Console.WriteLine($"> {command}: {result}");
        }
    }
}
