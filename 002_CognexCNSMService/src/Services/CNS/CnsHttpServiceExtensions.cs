using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Services.CNS
{
    /// <summary>
    /// Thin JSON helpers over CnsHttpService; they differ in whether failure throws or yields
    /// default.
    /// </summary>
    public static class CnsHttpServiceExtensions
    {
        /// <summary>
        /// Does a naive query with just a GET and nothing expected on the return.
        /// </summary>
        /// <param name="client">Generic CNS client to pass-through original credentials.</param>
        /// <param name="path">Path to query.</param>
        /// <returns>Void asynchronous task.</returns>
        public static async Task GetAsync(this CnsHttpService client, string path)
        {
            var response = await client.Client.GetAsync(path);

            // Failure throws with the status and body, so callers that ignore the result still see
            // errors.
            if (!response.IsSuccessStatusCode)
            {
                var status = response.StatusCode;
                var content = await response.Content.ReadAsStringAsync();
                throw new HttpRequestException($"Status: {status}\n{content}");
            }
        }

        /// <summary>
        /// Does a query with a GET and returns the type of object specified.
        /// </summary>
        /// <typeparam name="T">The generic type to assign and return.</typeparam>
        /// <param name="client">Generic CNS client to pass-through original credentials.</param>
        /// <param name="path">Path to query.</param>
        /// <returns>The specified generic type.</returns>
        public static async Task<T> GetAsync<T>(this CnsHttpService client, string path) 
        {
            var response = await client.Client.GetAsync(path);
        
            // On failure this returns default silently: null for reference types, 0 for ints.
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(content);
            }
        
            return default;
        }

        /// <summary>
        /// Does a query with a POST and format the request to the specified types, receives a response of the specified type.
        /// </summary>
        /// <typeparam name="T">The generic return type.</typeparam>
        /// <typeparam name="U">The generic request type.</typeparam>
        /// <param name="client">Generic CNS client to pass-through original credentials.</param>
        /// <param name="path">Path to query.</param>
        /// <param name="content">The content being sent with this request.</param>
        /// <returns>The specified generic type.</returns>
        public static async Task<T> PostAsync<T,U>(this CnsHttpService client, string path, U content) 
        {
            var serializedContent = JsonConvert.SerializeObject(content);
            var stringContent = new StringContent(serializedContent, Encoding.UTF8, "application/json");

            var response = await client.Client.PostAsync(path, stringContent);

            // typeof(T) is never null, so only the status code decides.
            if (response.IsSuccessStatusCode && typeof(T) != null)
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(responseContent);
            }

            // A failure gives default(T); callers cannot tell a failure apart from a genuine zero
            // or null result.
            return default;
        }

        /// <summary>
        /// Does a query with a POST and format the request to the specified types, receives a response of the specified type.
        /// </summary>
        /// <typeparam name="T">The generic request type.</typeparam>
        /// <param name="client">Generic CNS client to pass-through original credentials.</param>
        /// <param name="path">Path to query.</param>
        /// <param name="content">The content being sent with this request.</param>
        /// <returns>Void asynchronous task.</returns>
        public static async Task PostAsync<T>(this CnsHttpService client, string path, T content)
        {
            var serializedContent = JsonConvert.SerializeObject(content);
            var stringContent = new StringContent(serializedContent, Encoding.UTF8, "application/json");

            var response = await client.Client.PostAsync(path, stringContent);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            // The void overloads throw on failure instead of returning default.
            throw new HttpRequestException($"{ response.StatusCode }\n{ await response.Content.ReadAsStringAsync() }");
        }

        /// <summary>
        /// Does a query with a POST and format the request to the specified types, receives a response of the specified type.
        /// </summary>
        /// <param name="client">Generic CNS client to pass-through original credentials.</param>
        /// <param name="path">Path to query.</param>
        /// <param name="content">The content being sent with this request.</param>
        /// <returns>Void asynchronous task.</returns>
        public static async Task PostAsync(this CnsHttpService client, string path, HttpContent content = default)
        {
            // With the default null content, the POST is sent with no body.
            var response = await client.Client.PostAsync(path, content);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            throw new HttpRequestException($"{ response.StatusCode }\n{ await response.Content.ReadAsStringAsync() }");
        }
    }
}
