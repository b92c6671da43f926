// Finds a controller at the address given, connects, and prints who it is and what its HOME holds.
// Usage: dotnet run --project example -- 127.0.0.1
using DRAVEVIO.Robotics.Paint.Controller.IRC5;

string address = args.Length > 0 ? args[0] : "127.0.0.1";
ControllerInfo info = NetScanner.Scan(address).FirstOrDefault();
if (info == null)
{
    Console.WriteLine("No controller answered at " + address);
    return 1;
}
Controller controller = Controller.Create(info);
Console.WriteLine("Controller:  " + controller.GetName() + " (" + info.ControllerID + ")");
Console.WriteLine("System:      " + controller.SystemName);
Console.WriteLine("Version:     " + controller.GetVersionName());
Console.WriteLine("State:       " + controller.State);
foreach (var device in controller.StorageDevices)
    Console.WriteLine("Storage:     " + device.Name + " (" + device.Type + ")");
string home = controller.TranslatePath("%HOME%");
foreach (var file in controller.FileServices.GetFiles(home))
    Console.WriteLine("HOME file:   " + file.Name);
return 0;
