// Stands in for the Android head's launcher: starts the app on the stand-in phone and is its screen and finger.
using System;
using BrireRel.Droid;

var phone = new Phone { Echo = Console.WriteLine };
Console.WriteLine("BrireRel on the stand-in phone. " + Phone.Help);
phone.Start(new DeviceSetup());
string line;
while (!phone.Closed && (line = Console.ReadLine()) != null)
{
	if (Console.IsInputRedirected) Console.WriteLine("> " + line);
	phone.Run(line);
}
phone.Dispose();
