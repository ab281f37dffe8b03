using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// Attach this to each rebind button in the options menu.
/// Starts interactive rebinding when clicked, and updates its label with the current binding.
/// Refreshes display in real-time when any binding is changed.
/// </summary>
public class RebindButtonController : MonoBehaviour
{
    [Header("Rebind")]
    public string actionPath = "BaseMap/jumpBuffer";
    public int bindingIndex = 0;
    public bool rebindAll = true;

    public TMP_Text labelText;
    public TMP_Text labelTextShadow;
    public string displayName;

    private UnityEngine.UI.Button _btn;

    private void Start()
    {
        _btn = GetComponent<UnityEngine.UI.Button>();
        if (_btn != null)
            _btn.onClick.AddListener(BeginRebind);

        UpdateBindingDisplay();
        OptionsController.OnBindingChanged += OnBindingChanged;
    }

    private void OnDestroy()
    {
        if (_btn != null)
            _btn.onClick.RemoveListener(BeginRebind);
        OptionsController.OnBindingChanged -= OnBindingChanged;
    }

    private void OnBindingChanged(string path)
    {
        // Only changes to this button's own action update the label.
        if (path == actionPath)
            UpdateBindingDisplay();
    }

    /// <summary>
    /// Call this from the button's onClick event.
    /// </summary>
    public void BeginRebind()
    {
        if (OptionsController.Instance != null)
        {
            // -1 asks for all bindings of the action to be rebound; otherwise only bindingIndex
            // is.
            int targetIndex = rebindAll ? -1 : bindingIndex;
            OptionsController.Instance.StartInteractiveRebind(actionPath, targetIndex);
        }
        else
        {
            Debug.LogWarning("[RebindButton] No OptionsController.Instance found.");
        }
    }

    /// <summary>
    /// Updates the button label to show the current keybinding for this action.
    /// Also updates the shadow TMP_Text if assigned.
    /// </summary>
    public void UpdateBindingDisplay()
    {
        if (labelText == null) return;

        // Build the action name for the label
        string action = this.displayName;
        if (string.IsNullOrEmpty(action))
        {
            // Extract a display name from the action path (e.g., "BaseMap/jumpBuffer" -> "jumpBuffer")
            string[] parts = this.actionPath.Split('/');
            action = parts.Length > 0 ? parts[parts.Length - 1] : this.actionPath;
        }

        // Get the current binding display string
        string keyDisplay = "";
        if (OptionsController.Instance != null)
            keyDisplay = OptionsController.Instance.GetBindingDisplayString(this.actionPath);

        // An empty or missing binding string shows as "Unbound".
        string fullLabel = action + ": " + (string.IsNullOrEmpty(keyDisplay) ? "Unbound" : keyDisplay);

        labelText.text = fullLabel;

        // Update shadow text if available
        if (labelTextShadow != null)
            labelTextShadow.text = fullLabel;
    }
}
