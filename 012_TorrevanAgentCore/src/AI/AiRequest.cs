/*
 * Plain mutable data carriers: AiRequest holds an agent code, system and user prompts, model name,
 * an output-length cap and an external-provider flag, while AiResponse reports success, provider
 * used, model, text and error.
 */
namespace Torrevan.Agent.Core.AI
{
    public sealed class AiRequest
    {
        public string AgentCode { get; set; }
        public string SystemPrompt { get; set; }
        public string Prompt { get; set; }
        public string Model { get; set; }
        public int MaxOutputCharacters { get; set; }
        public bool AllowExternalProvider { get; set; }
    }

    public sealed class AiResponse
    {
        public bool Success { get; set; }
        public bool UsedExternalProvider { get; set; }
        public string ProviderName { get; set; }
        public string Model { get; set; }
        public string Text { get; set; }
        public string Error { get; set; }
    }
}
