/*
 * Keeps one persistent manager that collects every ScreenBase under all UIRoots, deactivates all
 * but background screens, and switches between them. NextScreen swaps main screens: it disables
 * the current one, records the target's type name in a static screen stack, and enables the
 * target. PopScreenStack uses that stack to step back. Other screens are opened and closed on top,
 * and modal ones are tracked by name in a separate stack. Reset must run before Start so the
 * screen list and stacks exist. Update then polls until a newly shown main screen is interactable
 * and fires its OnStartBeingInteractable hook.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;

/// <summary>
/// Handdle the top stack
/// </summary>
class ScreenManager : KartMonoBehaviour
{
    #region Variables

    List<ScreenBase> screens;
    internal static ScreenManager instance { get; private set; }
    internal static ScreenBase fallbackScreen { get; private set; }
    internal ScreenBase current { get; private set; }
    bool needToVerifyInteractable;

    internal static List<string> screenStack;
    internal static List<string> modalStack;

    private static System.Type startScreen = null;
    #endregion

    #region Mono Methods
    /// <summary>
    /// Repeats the same gathering and start-up as the first load, rebuilding the screen list and
    /// stacks before a screen is opened.
    /// </summary>
    void NewSceneLoaded()
    {
        Reset();
        Start();
    }

    void Awake()
    {
        // The first instance survives scene loads; any later copy destroys its own GameObject and
        // skips Reset.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        Reset();
    }

    void Reset()
    {

        // Clears the static NGUI click and press delegates before the screens are gathered again.
        UICamera.onClick = null;
        UICamera.onPress = null;

        screens = new List<ScreenBase>();
        foreach (UIRoot root in FindObjectsOfType<UIRoot>())
        {
            // Passing true includes inactive objects, so screens disabled in the scene are still
            // registered.
            screens.AddRange(root.gameObject.GetComponentsInChildren<ScreenBase>(true));
        }

        current = null;
        screenStack = new List<string>();
        modalStack = new List<string>();

        for (int i = 0; i < screens.Count; i++)
        {
            screens[i].InitScreen();

            // ScreenBackground screens stay active; every other screen starts deactivated until it
            // is opened.
            if (!(screens[i] is ScreenBackground))
            {
                screens[i].gameObject.SetActive(false);
            }

            if (startScreen == null)
            {
                // With no requested start screen, current becomes the last screen whose window has
                // isShowInStart set, or the first screen found if none has it.
                if (current == null || screens[i].m_uiWindow.isShowInStart)
                {
                    current = screens[i];
                }
            }
        }
    }

    void Start()
    {
        // A start screen set by SetStartScreen is used once and then cleared, so a later Start
        // falls back to the default choice.
        if (startScreen != null)
        {
            NextScreen(startScreen);
            startScreen = null;
        }
        else
        {
            // Only a main screen becomes the stack's first entry; another default screen is opened
            // without entering the stack.
            if (current is ScreenMain)
                screenStack.Add(current.GetType().Name);

            if (current != null)
                OpenScreen(current.GetType());
        }
        
    }

    void Update()
    {
        VerifyInteractable();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Next Main screen
    /// </summary>
    /// <param name="type"></param>
    internal static void NextScreen(Type type, OnCloseScreen callbackClose = null)
    {
        // Asking for the screen that is already current does nothing, and the stack is left
        // untouched.
        if (instance.current != null && instance.current.GetType() == type)
            return;

        ScreenBase target = instance.GetScreen(type);
        if (target == null)
        {
            Debug.LogError("Next - Screen not found!");
            return;
        }
        // Only ScreenMain subclasses can become current this way; overlay screens go through
        // OpenScreen.
        if (!(target is ScreenMain))
        {
            Debug.LogError("Next - Screen is not Main! -> " + type);
            return;
        }

        if (instance.current != null)
        {
            instance.current.ScreenDisable();
        }

        // The push happens before current changes, so PushScreenStack compares the target name
        // against the existing history.
        instance.PushScreenStack(target.GetType());
        instance.current = (ScreenMain)target;

        instance.current.ScreenEnable();
        // Update will call the target's OnStartBeingInteractable once, when its window reports
        // interactable.
        instance.needToVerifyInteractable = true;
    }

    /// <summary>
    /// Open a screen.
    /// </summary>
    /// <param name="type"></param>
    internal static void OpenScreen(Type type, bool isModal = false)
    {
        ScreenBase target = instance.GetScreen(type);

        if (target == null)
            return;

        // Only modal opens record a name, which lets CloseAllModals and IsModalOpen find them
        // later.
        if (isModal)
        {
            modalStack.Add(type.Name);
        }

        target.ScreenEnable();
    }

    /// <summary>
    /// Close a screen.
    /// </summary>
    /// <param name="type"></param>
    internal static void CloseScreen(Type type, bool isModal = false)
    {
        ScreenBase target = instance.GetScreen(type);
        if (target == null)
            return;

        if (isModal)
        {
            if (modalStack.Contains(type.Name))
            {
                modalStack.Remove(type.Name);
            }
        }

        target.ScreenDisable();
    }

    /// <summary>
    /// Matches the exact runtime type, so a base type never matches a subclass screen. Returns null
    /// when no screen matches.
    /// </summary>
    private ScreenBase GetScreen(Type type)
    {
        for (int i = 0; i < screens.Count; i++)
        {
            if (screens[i].GetType() == type) return screens[i];
        }
        return null;
    }

    void VerifyInteractable()
    {
        if (!needToVerifyInteractable) return;
        if (current == null) return;
        if (current.m_uiWindow.IsInteractable)
        {
            current.OnStartBeingInteractable();
            needToVerifyInteractable = false;
        }
    }

    private void PushScreenStack(Type next)
    {
        // With two or more entries, going to a screen already in the history trims everything
        // after it instead of adding a duplicate. Example: [Start, Story, Shop] followed by Story
        // gives IndexOf 1 and RemoveRange(2, 1), which leaves [Start, Story]. With zero or one
        // entry, the name is appended.
        if (screenStack.Count > 1)
        {
            int index = -1;
            try
            {
                index = screenStack.IndexOf(next.Name);
            }
            catch
            {
                index = -1;
                Debug.Log("State not found... It's a new state.");
            }
            if (index >= 0)
            {
                screenStack.RemoveRange(index + 1, screenStack.Count - index - 1);
                return;
            }
        }
        screenStack.Add(next.Name);
    }

    internal static void PopScreenStack()
    {
        if (screenStack.Count > 1)
        {
            // Steps back only when the stack top is the current screen. NextScreen to the entry
            // below then trims the top through PushScreenStack; for example, [A, B] becomes [A].
            if (instance.current.GetType().Name == screenStack[screenStack.Count - 1])
            { 
                // Assembly.GetType expects a full type name, so this resolves only screen classes
                // declared without a namespace in the executing assembly.
                Type previusScreen = Assembly.GetExecutingAssembly().GetType(screenStack[screenStack.Count - 2]);
                NextScreen(previusScreen);
            }
            else
            {
                Debug.LogError("Error current state stack!");
            }
        }
    }

    #endregion

    #region Tools

    /// <summary>
    /// Takes effect on the next Start, for example from NewSceneLoaded, where the type is opened
    /// through NextScreen instead of the default choice.
    /// </summary>
    internal static void SetStartScreen(Type type)
    {
        startScreen = type;
    }

    internal static bool ContainsScreenInStack(Type type)
    {
        return screenStack.Contains(type.Name);
    }

    internal static void RemoveScreen(Type type)
    {
        // List.Remove drops only the first matching name.
        if (!screenStack.Contains(type.Name))
            return;

        screenStack.Remove(type.Name);
    }

    /// <summary>
    /// The stored screen stays until ResetFallbackScreen runs or scene index 2 loads.
    /// </summary>
    internal static void SaveFallbackScreen()
    {
        fallbackScreen = instance.current;
    }

    internal static void ResetFallbackScreen()
    {
        fallbackScreen = null;
    }

    internal static void CloseAllModals()
    {
        // Goes from the end because each CloseScreen removes a name from modalStack during the
        // loop.
        for (int i = modalStack.Count - 1; i >= 0; i--)
        {
            CloseScreen(Assembly.GetExecutingAssembly().GetType(modalStack[i]), true);
        }
    }

    internal static bool IsModalOpen()
    {
        return modalStack.Count > 0;
    }

    #endregion

    #region Game Analytics

    void OnApplicationQuit()
    {
        Debug.Log("Application quit!");
    }

    #endregion

    private void OnLevelWasLoaded(int sceneIndex)
    {
        if(sceneIndex == 2)
        {
            ResetFallbackScreen();
        }
    }
}
