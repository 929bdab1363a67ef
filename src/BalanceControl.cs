/*
 * Publishes its balance through the static Instance, which the most recently awoken one sets.
 */
using UnityEngine;

public class BalanceControl : MonoBehaviour
{
    public static BalanceControl Instance;

    public float balance;

    private void Awake()
    {
        Instance = this;
    }
}
