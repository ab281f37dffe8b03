/*
 * Leaves time attack: ExitToTitle starts the fade, clears TallyController's time attack flag,
 * waits one scaled second, then switches scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TimeAttackExitController : MonoBehaviour
{
    [Header("References")]
    public TitleSceneTransitionController transition;
    public SceneController scene;

    public void ExitToTitle()
    {
        StartCoroutine(Exit());
    }

    private System.Collections.IEnumerator Exit()
    {
        transition.currentState = TitleSceneTransitionController.state.fadein;
        TallyController.timeAttackMode = false;
        yield return new WaitForSeconds(1f);
        scene.SwitchScene();
    }
}
