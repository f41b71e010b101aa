/*
 * This class has no members and no base type, and it does nothing.
 */
using UnityEngine;

namespace Evsaria
{
	public class GoalCollect
	{
	}
}
