using UnityEngine;
using TelteLor.UI;

// Plays the host's part: a main camera, a TextLabel and a ButtonControl, frames from the
// stand-in engine's loop, and one tap on the button through its touch screen.
class Receiver : MonoBehaviour
{
	void OnButtonClick(ButtonControl b)
	{
		System.Console.WriteLine("click callback: OnButtonClick from " + b.name);
	}
}

static class Program
{
	static void Main()
	{
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0f, 0f, -10f);
		cam.AddComponent<Camera>();

		TextLabel label = new GameObject("label").AddComponent<TextLabel>();
		label.font = new Font("Arial");
		label.text = "Hello";

		GameObject button = new GameObject("button");
		button.SetActive(false);
		BoxCollider col = button.AddComponent<BoxCollider>();
		col.size = new Vector3(2f, 1f, 0.1f);
		ButtonControl b = button.AddComponent<ButtonControl>();
		b.col = col;
		b.scale_pivot = button.transform;
		b.SetCallback(new GameObject("receiver").AddComponent<Receiver>().gameObject, "OnButtonClick");
		button.SetActive(true);

		EngineLoop.Step();
		System.Console.WriteLine("label vertices: " + label.GetComponent<MeshFilter>().sharedMesh.vertexCount);

		Vector2 at = Camera.main.WorldToScreenPoint(button.transform.position);
		foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
		{
			Touch t = new Touch();
			t.position = at;
			t.phase = phase;
			Input.SetTouches(t);
			EngineLoop.Step();
		}
	}
}
