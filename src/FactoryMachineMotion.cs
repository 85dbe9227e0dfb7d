/*
 * Drives each bounce machine from the global game time every frame, using the newspaper machine's
 * bounce logic without the newspapers.
 */
using UnityEngine;
using static NewspaperMachine;

public class FactoryMachineMotion : MonoBehaviour
{
    public NewspaperMachine.BounceMachine[] bounceMachines;

    void Update()
    {
        for (int i = 0; i < bounceMachines.Length; i++)
        {
            bounceMachines[i].Evaluate(Time.time);
        }
    }
}
