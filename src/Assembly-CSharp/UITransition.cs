/*
 * Base for animated UI panels. Opening and closing set the Animator bool "In" through virtual
 * hooks that subclasses can replace. A panel can be overridden by another UITransition, and each
 * frame UIUpdate restores it once that overriding panel is no longer open. On its first Update, a
 * panel with OpenByDefault opens itself.
 */
using UnityEngine;

public class UITransition : MonoBehaviour
{
	private Animator An;

	private bool Started = false;

	public bool OpenByDefault = false;

	private bool m_Open = false;

	private UITransition OverriddenBy;

	private void Update()
	{
		UIUpdate();
	}

	public bool IsOpen => m_Open;

	/// <summary>
	/// An open panel counts as foreground only while no other panel overrides it.
	/// </summary>
	public bool IsForeground
	{
		get
		{
			if (OverriddenBy != null)
			{
				return false;
			}
			return m_Open;
		}
	}

	/// <summary>
	/// Subclasses can return false to skip the UIRestore animation. The override is cleared either
	/// way.
	/// </summary>
	protected virtual bool Restore()
	{
		return true;
	}

	protected virtual void UIIn()
	{
		An.SetBool("In", value: true);
	}

	protected virtual void UIClose()
	{
		An.SetBool("In", value: false);
	}

	protected virtual void UIOverride()
	{
		An.SetBool("In", value: true);
	}

	protected virtual void UIRestore()
	{
		An.SetBool("In", value: true);
	}

	/// <summary>
	/// Subclasses that replace Update must call this, or default opening and override restoring
	/// stop.
	/// </summary>
	protected void UIUpdate()
	{
		if (!Started)
		{
			if (OpenByDefault)
			{
				OpenUI();
			}
			Started = true;
		}
		if (OverriddenBy != null && !OverriddenBy.IsOpen)
		{
			Debug.Log((object)"Overriding UI Closed!");
			RestoreUI();
		}
	}

	/// <summary>
	/// The Animator is looked up lazily on the first open or close and then cached.
	/// </summary>
	public void OpenUI()
	{
		if (((Component)this).gameObject != null)
		{
			((Component)this).gameObject.SetActive(value: true);
			if ((Object)An == (Object)null)
			{
				An = ((Component)this).GetComponent<Animator>();
			}
			UIIn();
			m_Open = true;
		}
	}

	public void ToggleUI()
	{
		if (m_Open)
		{
			CloseUI();
		}
		else
		{
			OpenUI();
		}
	}

	/// <summary>
	/// Closing also drops any override, so a closed panel is never restored.
	/// </summary>
	protected void CloseUI()
	{
		if ((Object)An == (Object)null)
		{
			An = ((Component)this).GetComponent<Animator>();
		}
		UIClose();
		m_Open = false;
		OverriddenBy = null;
	}

	protected void OverrideUI(UITransition T)
	{
		Debug.Log((object)("Overriding..." + ((Object)((Component)this).gameObject).name + " With " + ((Object)((Component)T).gameObject).name));
		UIOverride();
		OverriddenBy = T;
	}

	/// <summary>
	/// UIRestore runs only if an override existed and Restore allows it. OverriddenBy is always
	/// cleared.
	/// </summary>
	public void RestoreUI()
	{
		if (OverriddenBy != null && Restore())
		{
			UIRestore();
		}
		OverriddenBy = null;
	}

	protected virtual void TransitionComplete()
	{
	}
}
