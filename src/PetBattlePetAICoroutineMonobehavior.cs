/*
 * Component whose Start and Update do nothing.
 */
using UnityEngine;

public class PetBattlePetAICoroutineMonobehavior : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
