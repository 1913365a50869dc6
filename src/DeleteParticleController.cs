/*
 * Caches the ParticleSystem on its own GameObject when the component is constructed.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeleteParticleController : MonoBehaviour
{

    private ParticleSystem particle;
    
    public DeleteParticleController(float lifetime)
    {
        particle = GetComponent<ParticleSystem>();
    }

    void update()
    {

    }
}
