// A small working replacement for the pieces of the NGUI UI library that src/ calls (not NGUI's code):
// panels, labels, a toggle, click listeners, SetActive and a position tween.
using AnimationOrTween;
using UnityEngine;

public class UIPanel : MonoBehaviour { }

public class UILabel : MonoBehaviour {
	public string text = "";
}

/// <summary>A checkbox: a click flips its value.</summary>
public class UIToggle : MonoBehaviour {
	public bool value;

	void OnClick() { value = !value; }
}

public class UIEventListener : MonoBehaviour {
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	void OnClick() {
		if (onClick != null) onClick(gameObject);
	}

	/// <summary>Gets the object's listener, or adds one.</summary>
	public static UIEventListener Get(GameObject go) => go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
}

public static class NGUITools {
	public static void SetActive(GameObject go, bool state) { go.SetActive(state); }
}

/// <summary>Moves its transform from `from` to `to` over `duration` seconds, or back.</summary>
public class TweenPosition : MonoBehaviour {
	public Vector3 from, to;
	public float duration = 1f;
	public Direction direction = Direction.Reverse;
	float mFactor;

	public void PlayForward() { direction = Direction.Forward; }
	public void PlayReverse() { direction = Direction.Reverse; }

	void Update() {
		mFactor = System.Math.Clamp(mFactor + (int)direction * Time.deltaTime / duration, 0f, 1f);
		transform.localPosition = from + (to - from) * mFactor;
	}
}
