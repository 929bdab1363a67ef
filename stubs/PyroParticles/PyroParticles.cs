// Stands in for the rest of the PyroParticles package: only the types this project names.
namespace DigitalRuby.PyroParticles
{
    public class MeteorSwarmScript
    {
    }

    public class FireProjectileScript
    {
    }
}
