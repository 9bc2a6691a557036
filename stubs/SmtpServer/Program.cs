// A local SMTP server for runs, on the served netDumbster package: it accepts every message sent
// to 127.0.0.1 on the given port (default 2525) and prints it. It delivers nothing onwards.
using System.Net;
using netDumbster.smtp;

var port = args.Length > 0 ? int.Parse(args[0]) : 2525;
using var server = Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(port).Build();
server.MessageReceived += (sender, e) => Console.WriteLine(e.Message.Data + "\n");
Console.WriteLine($"SMTP stand-in listening on 127.0.0.1:{port}");
await Task.Delay(Timeout.Infinite);
