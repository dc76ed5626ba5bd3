/*
 * Passes every object that enters or leaves this trigger to the assigned PlayerController, without
 * filtering by tag.
 */
using UnityEngine;

namespace PlayerManagement
{
    public class InteractionSphere : MonoBehaviour
    {
        [SerializeField]
        private PlayerController playerController; 
    
        private void OnTriggerEnter(Collider other)
        {
            playerController.InteractionCubeEnter(other.gameObject);
        }
    
        private void OnTriggerExit(Collider other)
        {
            playerController.InteractionCubeExit(other.gameObject);
        }
    }
}
