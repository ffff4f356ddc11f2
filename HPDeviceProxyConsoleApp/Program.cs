/*
 * Starts a device proxy, keeps it running until console input arrives, then stops the same
 * instance and reports each step.
 */
using System;
using IXVEVO.Device.Proxy;

namespace HP_Device_Proxy_ConsoleApp
{
    class Program
    {
        static void Main(string[] args)
        {
            DeviceProxyServiceImpl proxyService = new DeviceProxyServiceImpl();
            proxyService.StartProxy();
            Console.WriteLine("started");
            // Console.Read blocks the main thread so the proxy keeps running; on an interactive
            // console it returns only after Enter is pressed.
            Console.Read();
            proxyService.StopProxy();
            Console.WriteLine("stopped");
        }
    }
}
