/*
 * Receives Input System action callbacks through the required PlayerInput and stores them as
 * values other scripts poll: movement, held flags for attack, reload and pause, and matching
 * ThisFrame flags that mark a new press. LateUpdate clears the ThisFrame flags, so Update code
 * sees each press during a single frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(PlayerInput))]
public class InputController : MonoBehaviour
{
    public Vector2 movement { get; private set; }
    
    public bool attack { get; private set; }
    public bool attackedThisFrame { get; private set; }
    
    public bool reload { get; private set; }
    public bool reloadedThisFrame { get; private set; }
    
    public bool pause { get; private set; }
    public bool pausedThisFrame { get; private set; }

    public PlayerInput input { get; private set; }


    private void Start()
    {
        input = GetComponent<PlayerInput>();
    }

    public void OnMove(InputAction.CallbackContext context)
    {
        // Reads the value in every phase, including canceled, where it is zero, so releasing the
        // stick resets movement.
        movement = context.ReadValue<Vector2>();
    }

    public void OnAttack(InputAction.CallbackContext context)
    {
        // Only started and canceled are handled; performed is ignored, so holding the button does
        // not set attackedThisFrame again.
        if (context.started)
        {
            attack = true;
            attackedThisFrame = true;
        } else if (context.canceled)
        {
            attack = false;
        }
    }
    
    public void OnReload(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            reload = true;
            reloadedThisFrame = true;
        }
        else if (context.canceled)
        {
            reload = false;
        }
    }

    public void OnPause(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            pause = true;
            pausedThisFrame = true;
        }
        else if (context.canceled)
        {
            pause = false;
        }
    }

    private void LateUpdate()
    {
        // Runs after all Update calls, so Player.Update can read pausedThisFrame before it is
        // cleared.
        attackedThisFrame = false;
        reloadedThisFrame = false;
        pausedThisFrame = false;
    }
}
