/*
 * Public hooks: one hands control to GameManager's main menu, the other fires the StartCinematic
 * trigger on this object's Animator.
 */
using UnityEngine;

public class IntroCinematic : MonoBehaviour
{
    public void EnterMenu()
    {
        GameManager.instance.EnterMenu();
    }

    public void StartCinematic()
    {
        GetComponent<Animator>().SetTrigger("StartCinematic");
    }
}
