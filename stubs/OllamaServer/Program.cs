// Stand-in for a language model served over the Ollama chat protocol: see ChatServer.cs.
// Usage: OllamaServer [--urls http://127.0.0.1:11434]
namespace OllamaServer;

internal static class Program
{
    private static Task Main(string[] args) => ChatServer.Create(args).RunAsync();
}
