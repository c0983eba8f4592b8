/*
 * Base for computer app windows. OS_Manager.CreateAppWindow instantiates one, then calls
 * Initialize and SetID, and OpenApp binds an OS_File, marks it open and retitles the window.
 * CloseApp hides the window through its manager and keeps it registered for reuse, while QuitApp
 * unregisters and destroys it through the active computer. With a gamepad, each frame restores
 * focus to firstSelect when the selection is lost or unusable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class OS_Window : MonoBehaviour
{
    public string windowName = "NULLNAME";
    public OS_File file;

    public UnityEvent openEvent;
    public UnityEvent closeEvent;
    public UnityEvent moveEvent;
    UI_Window ui;

    public bool forceFront = false;
    internal OS_Manager os;
    internal string id;
    public System.Action openAction;
    public Selectable firstSelect;

    CanvasGroup canvasGroup;

    public virtual void Start()
	{
        ui = GetComponent<UI_Window>();

        if (ui != null)
            if (ui.GetTitleBar() != null)
                ui.GetTitleBar().SetTitle(this.windowName);

        // Ensures a CanvasGroup exists, since OS_Manager toggles interactable on each app child's
        // group.
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
            canvasGroup = this.gameObject.AddComponent<CanvasGroup>();
    }

    void Update()
    {
        // forceFront keeps the window last in sibling order, so it draws on top and is the one
        // CheckAppSelectability leaves interactable.
        if (forceFront)
            transform.SetAsLastSibling();

        CheckFirstSelect();
	}

	/// <summary>
	/// Unlike QuitApp, this dereferences file without a check, so a file must be bound.
	/// </summary>
	public virtual void CloseApp()
	{
        OS_Manager.soundPlayer.PlaySound("os:file-close");
        this.closeEvent.Invoke();
        file.CloseFile();
        os.CloseAppWindow(this, id);
	}

    public virtual void QuitApp()
    {
        // Goes through activeComputer rather than the stored os.
        OS_Manager.activeComputer.QuitAppWindow(this, this.id);
        if (file)
            file.CloseFile();
        this.closeEvent.Invoke();
	}

    public virtual void OpenApp(OS_File f)
	{
        this.file = f;
        if(file)
		{
            file.open = true;
            file.fileInfo.open = true;
		}

        openEvent.Invoke();
        if (file)
            SetWindowName(file.fileInfo.name);
        openAction?.Invoke();
    }

    public void MoveToTop()
	{
        transform.SetAsLastSibling();
	}

    public void SetID(string s)
	{
        id = s;
	}

    public void Initialize(OS_Manager o)
	{
        os = o;
	}

    /// <summary>
    /// The title is taken from file.fileInfo.name, so file must be set.
    /// </summary>
    internal void SetWindowName(string name)
    {
        this.windowName = file.fileInfo.name;
        this.gameObject.name = this.file.fileInfo.name;

        if (ui != null)
            if (ui.GetTitleBar() != null)
                ui.GetTitleBar().SetTitle(this.windowName);
    }

    /// <summary>
    /// Calls SelectFirst when nothing is selected, or the selection is inactive or not
    /// interactable. SelectFirst does nothing if firstSelect is missing or disabled.
    /// </summary>
    public void CheckFirstSelect()
	{
        if (!InputManager.IsGamepad())
            return;

        if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
        {
            SelectFirst();
        }
        else if(!UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.activeInHierarchy || !UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().IsInteractable())
		{
                SelectFirst();
		}
    }

    public virtual void SelectFirst()
	{
        if (firstSelect == null || !firstSelect.interactable)
            return;

        firstSelect.Select();
	}
}
