/*
 * Sends an agent request to an HTTP gateway named by environment variables when the request
 * permits it, and otherwise returns a local-evidence result with no text. GenerateAsync reads the
 * endpoint, key and default model on every call, posts a JSON body, and takes the answer from the
 * first non-blank of the text, content or answer fields. A non-success status, an unparsable or
 * empty reply, a timeout and any thrown exception all end in Local, which marks the response
 * unsuccessful and puts the reason in Error.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Torrevan.Agent.Core.AI;

namespace Torrevan.Agent.Service.Infrastructure
{
    /// <summary>
    /// Hybrid provider boundary: local evidence result unless a configured external gateway is allowed and answers.
    /// The gateway must return JSON with any of: text, content, answer.
    /// </summary>
    public sealed class HybridAiProvider : IAiProvider
    {
        public async Task<AiResponse> GenerateAsync(AiRequest request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException("request");
            var endpoint = Environment.GetEnvironmentVariable("TORREVAN_AGENT_AI_ENDPOINT");
            var apiKey = Environment.GetEnvironmentVariable("TORREVAN_AGENT_AI_API_KEY");
            var defaultModel = Environment.GetEnvironmentVariable("TORREVAN_AGENT_AI_MODEL");
            // Without permission or an endpoint no network call is made; the result is named
            // LocalEvidence and has no Error, unlike a failed gateway attempt, which is named
            // LocalFallback.
            if (!request.AllowExternalProvider || string.IsNullOrWhiteSpace(endpoint)) return Local(request, "LocalEvidence");

            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(45);
                    // The key is optional; without one, the request carries no Authorization
                    // header.
                    if (!string.IsNullOrWhiteSpace(apiKey)) client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
                    var serializer = new JavaScriptSerializer();
                    // A blank request model falls back to the environment default, which may
                    // itself be null and is then serialized as null.
                    var body = serializer.Serialize(new { agent = request.AgentCode, model = string.IsNullOrWhiteSpace(request.Model) ? defaultModel : request.Model, system = request.SystemPrompt, prompt = request.Prompt, maxOutputCharacters = request.MaxOutputCharacters });
                    using (var content = new StringContent(body, Encoding.UTF8, "application/json"))
                    using (var response = await client.PostAsync(endpoint, content, cancellationToken).ConfigureAwait(false))
                    {
                        var raw = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (!response.IsSuccessStatusCode) return Local(request, "LocalFallback", "Gateway HTTP " + (int)response.StatusCode);
                        string text = null; string model = null;
                        try
                        {
                            // Malformed JSON throws here and the empty catch swallows it, so text
                            // stays null and the no-text fallback below applies.
                            var obj = serializer.Deserialize<Dictionary<string, object>>(raw);
                            object v; if (obj != null && obj.TryGetValue("text", out v)) text = Convert.ToString(v);
                            if (string.IsNullOrWhiteSpace(text) && obj != null && obj.TryGetValue("content", out v)) text = Convert.ToString(v);
                            if (string.IsNullOrWhiteSpace(text) && obj != null && obj.TryGetValue("answer", out v)) text = Convert.ToString(v);
                            if (obj != null && obj.TryGetValue("model", out v)) model = Convert.ToString(v);
                        }
                        catch { }
                        if (string.IsNullOrWhiteSpace(text)) return Local(request, "LocalFallback", "Gateway returned no text.");
                        // With MaxOutputCharacters 100 and a 250-character reply, only the first
                        // 100 characters are kept; zero or a negative value disables the cap.
                        if (request.MaxOutputCharacters > 0 && text.Length > request.MaxOutputCharacters) text = text.Substring(0, request.MaxOutputCharacters);
                        return new AiResponse { Success = true, UsedExternalProvider = true, ProviderName = "JalnovoAIGateway", Model = model, Text = text };
                    }
                }
            }
            catch (Exception ex) { return Local(request, "LocalFallback", ex.Message); }
        }

        /// <summary>
        /// Success is false even on the deliberate local path, so Success only shows whether
        /// gateway text came back.
        /// </summary>
        private static AiResponse Local(AiRequest request, string provider, string error = null) => new AiResponse { Success = false, UsedExternalProvider = false, ProviderName = provider, Model = "local-evidence", Text = null, Error = error };
    }
}
