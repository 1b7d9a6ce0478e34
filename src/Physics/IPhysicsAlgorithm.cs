/*
 * Declares a marker interface that has no members to implement.
 */
namespace Agilent.Physics
{
	public interface IPhysicsAlgorithm
	{
	}
}
