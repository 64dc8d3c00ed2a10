/*
 * Damages ships hit by this object's particles: each collision calls Hit on a ShipHealth component
 * if present.
 */
using UnityEngine;

public class Particles : MonoBehaviour
{
    private void OnParticleCollision(GameObject other)
    {
        Debug.Log("Collision");
        ShipHealth shipHealth;
        if (other.gameObject.TryGetComponent<ShipHealth>(out shipHealth))
        {
            shipHealth.Hit();
        }
    }
}
