/*
 * Sets sprite draw order from height so lower objects draw in front. Example: y = 1.234 gives
 * round(123.4) = 123 and order -123, while y = -2 gives order 200.
 */
using UnityEngine;

public class LayerSorter : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    [SerializeField] private bool updateEachFrame = true;
    private int accuracy = 100;

    private void Start()
    {
        spriteRenderer = GetComponentInParent<SpriteRenderer>();
        Update();
        // With updateEachFrame off, this GameObject is deactivated after the one sort in Start,
        // which stops further Update calls.
        gameObject.SetActive(updateEachFrame);
    }

    private void Update()
    {
        spriteRenderer.sortingOrder = Mathf.RoundToInt(transform.position.y * accuracy) * -1;
    }
}
