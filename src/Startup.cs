/*
 * Registers the web app's services and builds its request pipeline. ConfigureServices adds
 * controllers, an any-origin CORS policy named CorsPolicy, a Swagger document named v1, and JWT
 * bearer authentication keyed from the Jwt:Issuer and Jwt:Key configuration values. Configure
 * orders middleware as exception handling, Swagger, HTTPS redirect, routing, CORS, authentication,
 * authorization and endpoints. Authentication must come before authorization for endpoint policies
 * to see the user.
 */
using System;
using System.Text;
using melsafen.Manager;
using melsafen.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpsPolicy;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration.UserSecrets;
using Swashbuckle.AspNetCore.SwaggerUI;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.IdentityModel.Tokens;
using Microsoft.AspNetCore.Authentication.JwtBearer;

namespace melsafen
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Supplied by the host through the constructor and read for the JWT settings.
        /// </summary>
        public IConfiguration Configuration { get; }

        /// <summary>
        /// 設置MVC服務
        /// </summary>
        /// <param name="services">服務集合</param>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();
            #region swagger配置
            //跨來源設定
            services.AddCors(options =>
            {
                // AllowAnyOrigin cannot be combined with AllowCredentials; adding credentials
                // would make building this policy throw.
                options.AddPolicy("CorsPolicy",
                    policy => policy.AllowAnyOrigin() //允許任何主機位置 
                        .AllowAnyHeader() //允許任何Header標頭
                        .AllowAnyMethod()); //允許任何方法(Get, Post, Head, Put) 
            });
            //Swagger 自動api說明文件
            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo
                {
                    Title = "daltaLor OpenAPI Demo",
                    Version = "v1",
                    Contact = new Microsoft.OpenApi.Models.OpenApiContact()
                    {
                        Name = "操作說明",
                        Url = new Uri("http://docs.example/API_Swagger/Instructions.aspx")
                    }
                });
            });
            //jwt token
            services.AddAuthentication("Bearer")
                .AddJwtBearer(options =>
                    {
                        // Audience is checked against the same Jwt:Issuer value, so a token's aud
                        // must equal the issuer. A missing Jwt:Key makes Encoding.UTF8.GetBytes
                        // throw when these options are first built.
                        options.TokenValidationParameters = new TokenValidationParameters
                        {
                            ValidateIssuer = true,
                            ValidIssuer = Configuration["Jwt:Issuer"],
                            ValidateAudience = true,
                            ValidAudience = Configuration["Jwt:Issuer"],
                            ValidateLifetime = true,

                            ValidateIssuerSigningKey = true,
                            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Configuration["Jwt:Key"]))
                        };
                    }
                    );
            #endregion
            services.AddMvc(options =>
            {
                options.EnableEndpointRouting = false;
            });
            // This second call adds no options; the EnableEndpointRouting setting from the first
            // call still applies because option actions accumulate.
            services.AddMvc();
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Outside Development, an unhandled exception yields a bare 500 with an empty body.
            if (env.IsDevelopment())
                app.UseDeveloperExceptionPage();
            else
                app.UseExceptionHandler(errorApp => errorApp.Run(context =>
                {
                    context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                    return System.Threading.Tasks.Task.CompletedTask;
                }));

            app.UseSwagger();
            app.UseSwaggerUI(c =>
            {
                // The path must match the v1 name passed to SwaggerDoc, so renaming one needs the
                // other.
                c.SwaggerEndpoint("/swagger/v1/swagger.json", "User");
            });
            app.UseHttpsRedirection();

            app.UseRouting();
            // The policy name must match the one registered in ConfigureServices. Its place
            // between UseRouting and UseEndpoints lets it apply to routed endpoints.
            app.UseCors("CorsPolicy");
            //jwt token
            app.UseAuthentication();

            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }

        #region WebHost["http://localhost:6000/"] 使用範例
        /// <summary>
        /// Program builds its own host and does not call this one, which would also bind the server
        /// to a fixed local port.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(builder =>
                {
                    builder.UseStartup<Startup>();//指定用哪個啟動類
                    builder.UseUrls("http://localhost:6000/");
                });
        #endregion
    }
}
