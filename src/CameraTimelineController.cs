/*
 * Binds a timeline's tracks to scene objects before it plays. Awake stops the director from
 * auto-playing and binds the CinemachineBrain to the first Cinemachine-looking output. It then
 * fills each still-unbound camera-related output with an object found by track name or, failing
 * that, by type, and finally disables this component. BindBrain must run first, because its
 * binding makes that track count as already bound in BindExposedReferences. Problems are reported
 * through Debug logs rather than exceptions.
 */
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
public class CameraTimelineController : MonoBehaviour
{
    [Header("References")]
    private CinemachineBrain brain;
    private PlayableDirector director;

    /// <summary>
    /// These private fields are not serialized, so their initial values are fixed: the empty
    /// trackName lets any Cinemachine track match, and searchInactiveObjects false limits name and
    /// type searches to active objects.
    /// </summary>
    [Header("Timeline")]
    private string trackName = "";
    private bool searchInChildrenFirst = true;
    private bool searchInactiveObjects = false;

    [Header("Auto Binding")]
    private bool autoBindExposedReferences = true;
    private bool bindOnlyCameraTracks = true;

    private void Awake()
    {
        director = GetComponent<PlayableDirector>();

        // Mute Awake Play Here
        director.playOnAwake = false;

        BindBrain();

        if (autoBindExposedReferences)
        {
            BindExposedReferences();
        }

        // Disable ourselves so we don't interfere with the main game loop, instead we're ran when the cutscene actually needs to play
        enabled = false;
    }

    private void BindBrain()
    {
        // Find CinemachineBrain if not assigned
        if (brain == null)
        {
            // brain is not assigned before this point, so the search always runs, first in this
            // object's children and then across the whole scene.
            if (searchInChildrenFirst)
            {
                brain = GetComponentInChildren<CinemachineBrain>();
            }

            if (brain == null)
            {
                brain = FindFirstObjectByType<CinemachineBrain>();
            }
        }

        if (brain == null)
        {
            Debug.LogError("No CinemachineBrain found! Please add one to your camera or assign it manually.", this);
            return;
        }

        // Check timeline
        if (director.playableAsset == null)
        {
            Debug.LogError("PlayableDirector has no timeline asset assigned!", this);
            return;
        }

        // Check timeline bindings
        foreach (PlayableBinding binding in director.playableAsset.outputs)
        {
            // A binding counts as Cinemachine if its output type is exactly CinemachineBrain, or
            // if its stream name or output type name contains "Cinemachine".
            bool isCinemachineTrack = binding.outputTargetType == typeof(CinemachineBrain) 
                || binding.streamName.Contains("Cinemachine") 
                || binding.outputTargetType.Name.Contains("Cinemachine");

            bool isCorrectTrack = string.IsNullOrEmpty(trackName) || binding.streamName == trackName;

            if (isCinemachineTrack && isCorrectTrack)
            {
                director.SetGenericBinding(binding.sourceObject, brain);
                Debug.Log("Successfully bound CinemachineBrain to track: " + binding.streamName, this);
                // Only the first matching output gets the brain; later Cinemachine outputs are
                // also skipped by BindExposedReferences.
                return;
            }
        }

        // If we got here, we couldn't find a suitable track
        Debug.LogWarning("No suitable Cinemachine track found in the timeline. Make sure your timeline has a Cinemachine track.", this);
    }

    private void BindExposedReferences()
    {
        // Auto bind PlayableDirector exposed references.
        if (director.playableAsset == null)
        {
            return;
        }

        foreach (PlayableBinding binding in director.playableAsset.outputs)
        {
            // If it's already bound, skip (we don't want to negate the already bounded reference)
            if (director.GetGenericBinding(binding.sourceObject) != null)
            {
                // Bindings already set, in the editor or by BindBrain, are left as they are.
                continue;
            }

            // Skip Cinemachine tracks.
            bool isCinemachineTrack = binding.outputTargetType == typeof(CinemachineBrain) 
                || binding.streamName.Contains("Cinemachine") 
                || binding.outputTargetType.Name.Contains("Cinemachine");

            if (isCinemachineTrack)
            {
                continue;
            }

            // Check if we should bind this track
            if (ShouldBindTrack(binding))
            {
                AutoBindTrack(binding);
            }
        }
    }

    private bool ShouldBindTrack(PlayableBinding binding)
    {
        // With bindOnlyCameraTracks true, only outputs passing IsCameraRelatedType are bound;
        // GameObject and Transform outputs fail that check by name.
        if (bindOnlyCameraTracks)
        {
            return IsCameraRelatedType(binding.outputTargetType);
        }

        // Otherwise bind everything except GameObject and Transform tracks.
        return binding.outputTargetType != typeof(GameObject) && binding.outputTargetType != typeof(Transform);
    }

    private bool IsCameraRelatedType(System.Type type)
    {
        // The name test is loose: any type whose name contains "Camera" qualifies, whether or not
        // it derives from a Unity or Cinemachine camera class.
        return type == typeof(Camera) || 
               type == typeof(CinemachineCamera) || 
               type.IsSubclassOf(typeof(CinemachineVirtualCameraBase)) ||
               type.Name.Contains("Camera");
    }

    private void AutoBindTrack(PlayableBinding binding)
    {
        System.Type targetType = binding.outputTargetType;

        // Try to find the object by name if it's part of the track name.
        GameObject namedObject = FindObjectByName(binding.streamName);

        // The stream name doubles as an object name: a track called "IntroCam" targeting Camera
        // binds the Camera on the object named IntroCam if it has one, otherwise the type search
        // below runs.
        if (namedObject != null)
        {
            Component namedComponent = namedObject.GetComponent(targetType);

            if (namedComponent != null)
            {
                director.SetGenericBinding(binding.sourceObject, namedComponent);
                Debug.Log("Bound " + binding.streamName + " to " + namedObject.name, this);
                return;
            }
        }

        // Else, find any object of the target type.

        Object foundObject = FindObjectByType(targetType);
        // The fallback binds whichever object the type search returns first, so with several
        // candidates the choice is not controlled.
        if (foundObject != null)
        {
            director.SetGenericBinding(binding.sourceObject, foundObject);
            Debug.Log("Bound " + binding.streamName + " to " + foundObject.GetType().Name, this);
            return;
        }

        Debug.LogWarning("Could not find object for track: " + binding.streamName + " (" + targetType.Name + ")", this);
    }

    private GameObject FindObjectByName(string objectName)
    {
        // Try to find in active objects.
        GameObject foundObject = GameObject.Find(objectName);

        // Resources.FindObjectsOfTypeAll also returns loaded assets such as prefabs; the
        // scene.isLoaded check keeps only objects placed in a loaded scene, and the first match
        // wins.
        if (foundObject == null && searchInactiveObjects)
        {
            // Try to find in inactive objects.
            List<GameObject> allObjects = new List<GameObject>();

            foreach (GameObject candidate in Resources.FindObjectsOfTypeAll<GameObject>())
            {
                if (candidate.name == objectName && candidate.scene.isLoaded)
                {
                    allObjects.Add(candidate);
                }
            }

            if (allObjects.Count > 0)
            {
                foundObject = allObjects[0];
            }
        }

        return foundObject;
    }

    private Object FindObjectByType(System.Type type)
    {
        // Search components or GameObjects depending on the requested type
        if (type.IsSubclassOf(typeof(Component)) || type == typeof(Component))
        {
            // Component types and GameObject take separate branches because GameObject is not a
            // Component, and any other output type returns null. FindObjectsSortMode.None gives no
            // fixed order, so objects[0] is not a defined pick.
            Component[] objects = searchInactiveObjects ?
                FindObjectsByType(type, FindObjectsInactive.Include, FindObjectsSortMode.None) as Component[] :
                FindObjectsByType(type, FindObjectsInactive.Exclude, FindObjectsSortMode.None) as Component[];

            if (objects != null && objects.Length > 0)
            {
                return objects[0];
            }
        }
        else if (type == typeof(GameObject))
        {
            // Handle GameObject type specifically
            GameObject[] objects = searchInactiveObjects ?
                FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None) :
                FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

            if (objects != null && objects.Length > 0)
            {
                return objects[0];
            }
        }

        return null;
    }
}
