// Stands in for the TechHub client framework's agent interface and agent.
namespace Torritix.Client.Framework.Interfaces;

public interface IAgent
{
}

public class Agent : IAgent
{
}
