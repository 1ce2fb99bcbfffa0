// Stand-in for the phone: the host example. It starts the app against the backend stand-in and then takes the
// commands that Phone.Do lists, one a line, until "quit" or the end of the input.
using System;
using PhoneHost;

// MINIMUM_APP_VERSION sets the backend's version gate (job 22: the update required page).
string minimumAppVersion = Environment.GetEnvironmentVariable("MINIMUM_APP_VERSION") ?? "0";
Phone phone = Phone.Start(new Backend.BackendServer { MinimumAppVersion = minimumAppVersion }.Start());
Console.WriteLine(phone.Do("show"));
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length > 0)
    {
        Console.WriteLine(phone.Do(line.Trim()));
    }
}
phone.Quit();
