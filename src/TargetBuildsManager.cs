/*
 * Hides one of two inspector-set object groups at Start, chosen by isWebBuild.
 */
using PetPumpkin;
using UnityEngine;

public class TargetBuildsManager : MonoBehaviour
{
    bool isWebBuild;
    [SerializeField] GameObject[] toDeactivateForWeb;
    [SerializeField] GameObject[] toDeactivateForNonWeb;

    private void Awake()
    {
    }

    private void Start()
    {
        // When isWebBuild is true the web list is deactivated, otherwise the other list.
        foreach(GameObject gameObject in isWebBuild ? toDeactivateForWeb : toDeactivateForNonWeb)
        {
            gameObject.SetActive(false);
        }
    }
}
