/*
 * Entry point that builds the generic host with default configuration and logging, lets Startup
 * register services and the request pipeline, and runs until shutdown. Startup's own
 * CreateHostBuilder is not the one used here.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace melsafen
{
    /// <summary>
    /// 程式入口
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {   //跟Start有關的配置
                    webBuilder.UseStartup<Startup>();
                });
    }
}
