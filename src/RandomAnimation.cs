/*
 * Animator behaviour that sets the RandomAnimation parameter on entry: 0 to 2 when a state starts,
 * 0 or 1 when a sub-state machine starts.
 */
using UnityEngine;

public class RandomAnimation : StateMachineBehaviour
{
    private const string m_RandomAnimationString = "RandomAnimation";

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        int random = Random.Range(0, 3);
        animator.SetInteger(m_RandomAnimationString, random);
    }

	public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
	{
        int random = Random.Range(0, 2);
        animator.SetInteger(m_RandomAnimationString, random);
	}
}
