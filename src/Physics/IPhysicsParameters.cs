/*
 * Declares another empty marker interface, one with no members either.
 */
namespace Agilent.Physics
{
	public interface IPhysicsParameters
	{
	}
}
