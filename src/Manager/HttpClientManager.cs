/*
 * Builds a new HttpClient for FCM on each call and hands it to the caller, who owns and disposes
 * it. Its base address comes from the FCM_URL environment variable or a built-in default. It sends
 * a JSON Accept header and a key-style Authorization header.
 */
using System;
using System.Net;
using melsafen.Model;
using System.Net.Http;

namespace melsafen.Manager
{
    public class HttpClientManager
    {
        private static readonly string fcmURL = Environment.GetEnvironmentVariable("FCM_URL") ?? "https://fcm.googleapis.com/";
        private static readonly string token = "YOUR_FCM_SERVER_KEY";

        public static HttpClient GetFcmHttpClient()//後端發送推播
        {
            HttpClient client = new HttpClient
            {
                BaseAddress = new Uri(fcmURL)
            };
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "key=" + token);
            return client;
        }
    }
}
