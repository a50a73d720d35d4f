/*
 * Turns the first touch into scene interaction: it finds objects under the finger with 2D or 3D
 * raycasts, optionally filtered by tag or layer. It moves those objects or the main camera within
 * configured bounds, and can let a released object glide to a stop. The pick methods store their
 * hit in dragObj, which DragVelocity later hands to the DragCorVelocity coroutine. OnTouchBeginPos
 * and OnTouchScreen cancel any running glide before recording new positions. The delta helpers and
 * the glide read those shared fields, so the two touch methods must run first for the values to be
 * current. SetScreenSize and SetCameraSize set the clamp ranges the movement methods use.
 */
using UnityEngine; using System; using System.Collections; using System.Collections.Generic; using System.Reflection;public class Sc_InputManager : MonoBehaviour
{
	/// <summary>
	/// Finger position when the touch started; GetDeltaPos and the glide direction both measure
	/// from it.
	/// </summary>
	private Vector2 vBeginTouchPos = Vector2.zero;
	private Vector2 vLastTouchPos = Vector2.zero;
	private Vector2 vCurrTouchPos = Vector2.zero;
	/// <summary>
	/// Filled each frame by Sc_SceneManager.GetTouchPos, then overwritten by DragCorVelocity with
	/// its starting speed.
	/// </summary>
	private Vector2 vDeltaPos = Vector2.zero;
	private GameObject dragObj;
	/// <summary>
	/// Handle of the running glide coroutine, or null when none runs; StopCoroutine needs it to
	/// cancel that glide.
	/// </summary>
	private IEnumerator dragCor;
	private bool dragMove;
	public bool isDragMove { get { return this.dragMove; } set { this.dragMove = value; } }

	/// <summary>
	/// Bounds for dragged objects: EventDragMove compares them with screen pixels, while
	/// EventDragAwayMove and the glide compare them with local positions.
	/// </summary>
	private Vector2 vMinScreenSize = Vector2.zero;
	private Vector2 vMaxScreenSize = new Vector2(Screen.width, Screen.height);


	/// <summary>
	/// Bounds read only by EventDragCameraMove.
	/// </summary>
	private Vector2 vMinCameraSize = Vector2.zero;
	private Vector2 vMaxCameraSize = new Vector2(Screen.width, Screen.height);

	public void OnTouchBeginPos()
	{
		// A stopped coroutine never reaches its own reset at the end of DragCorVelocity, so the
		// glide state is cleared here by hand.
		if (null != dragCor)
		{
			StopCoroutine(dragCor);
			dragObj = null;
			dragCor = null;
			dragMove = false;
		}

		vBeginTouchPos = Input.GetTouch(0).position;
	}

	public void OnTouchScreen()
	{
		if (null != dragCor)
		{
			StopCoroutine(dragCor);
			dragObj = null;
			dragCor = null;
			dragMove = false;
		}

		// Fills the last, current and delta fields from the scene manager, so the drag and glide
		// math below uses the same positions it sees.
		Sc_SceneManager.Instance.GetTouchPos(out vLastTouchPos, out vCurrTouchPos, out vDeltaPos);
	}

	public void SetScreenSize(Vector2 vMin, Vector2 vMax)
	{
		vMinScreenSize = vMin;
		vMaxScreenSize = vMax;
	}

	public void SetCameraSize(Vector2 vMin, Vector2 vMax)
	{
		vMinCameraSize = vMin;
		vMaxCameraSize = vMax;
	}

	public GameObject OnClickObj2D()
	{
		dragObj = null;

		Vector3 pos = Vector3.zero;
		pos = Input.GetTouch(0).position;
		// Assigning to Vector2 drops z, so the raycast works on the touch's x,y in world space.
		Vector2 vMPos = Camera.main.ScreenToWorldPoint(pos);
		// A zero direction and zero distance turn the raycast into a point test: it hits whatever
		// 2D collider lies under the finger.
		RaycastHit2D hit = Physics2D.Raycast(vMPos, Vector2.zero, 0f);
		if (hit)
		{
			dragObj = hit.collider.gameObject;
		}

		if (dragObj == null)
		{
			return null;
		}
		return dragObj;
	}

	public GameObject OnClickObj2DByTag(string objTag)
	{
		dragObj = null;
		Vector3 pos = Vector3.zero;
		pos = Input.GetTouch(0).position;
		Vector2 vMPos = Camera.main.ScreenToWorldPoint(pos);
		RaycastHit2D hit = Physics2D.Raycast(vMPos, Vector2.zero);
		if (hit)
		{
			dragObj = hit.collider.gameObject;
		}
		if (dragObj == null)
		{
			return null;
		}
		if (dragObj.CompareTag(objTag))
		{
			return dragObj;
		}
		return null;
	}

	public GameObject OnClickObj2DByTagInList(string objTag)
	{
		dragObj = null;
		Vector3 pos = Vector3.zero;
		pos = Input.GetTouch(0).position;
		Vector2 vMPos = Camera.main.ScreenToWorldPoint(pos);
		// RaycastAll returns every collider at the point, so a tagged object still matches when an
		// untagged one lies on top. Unlike the other pick methods, the match is not stored in
		// dragObj.
		RaycastHit2D[] hit = Physics2D.RaycastAll(vMPos, Vector2.zero);
		foreach (RaycastHit2D each in hit)
		{
			if (each.collider.gameObject.CompareTag(objTag))
			{
				return each.collider.gameObject;
			}
		}

		return null;
	}

	public GameObject OnClickLayerObj2D(string objTag, int lay)
	{
		dragObj = null;
		Vector3 pos = Vector3.zero;
		pos = Input.GetTouch(0).position;
		Vector2 vMPos = Camera.main.ScreenToWorldPoint(pos);
		// The shift turns a layer index into a mask, for example lay 8 gives 256, so only that
		// layer can be hit.
		RaycastHit2D hit = Physics2D.Raycast(vMPos, Vector2.zero, 100.0f, 1 << lay);
		if (hit)
		{
			dragObj = hit.collider.gameObject;
		}
		if (dragObj == null)
		{
			return null;
		}
		if (dragObj.CompareTag(objTag))
		{
			return dragObj;
		}
		return null;
	}

	public GameObject OnClickObj()
	{
		dragObj = null;
		RaycastHit hit;
		Vector3 pos = Vector3.zero;
		pos = Input.GetTouch(0).position;
		// The 3D variant casts a ray from the main camera through the touch point and takes the
		// nearest collider.
		Ray ray = Camera.main.ScreenPointToRay(pos);
		if (Physics.Raycast(ray, out hit))
		{
			dragObj = hit.collider.gameObject;
		}
		if (dragObj == null)
		{
			return null;
		}
		return dragObj;
	}

	public GameObject OnClickObjByTag(string objTag)
	{
		dragObj = null;
		RaycastHit hit;
		Vector3 pos = Vector3.zero;
		pos = Input.GetTouch(0).position;
		Ray ray = Camera.main.ScreenPointToRay(pos);
		if (Physics.Raycast(ray, out hit))
		{
			dragObj = hit.collider.gameObject;
		}
		if (dragObj == null)
		{
			return null;
		}
		if (dragObj.CompareTag(objTag))
		{
			return dragObj;
		}
		return null;
	}

	public GameObject OnClickUI(string uiTag)
	{
		Vector3 pos = Vector3.zero;
		pos = Input.GetTouch(0).position;
		dragObj = null;
		// UICamera.Raycast tests the UI at the touch point and leaves the hit in
		// UICamera.hoveredObject.
		if (UICamera.Raycast(pos))
		{
			dragObj = UICamera.hoveredObject;
			if (dragObj.CompareTag(uiTag))
			{
				return dragObj;
			}
		}

		return null;
	}

	public GameObject OnClickLayerObj(string objTag, int lay)
	{
		Vector3 pos = Vector3.zero;
		pos = Input.GetTouch(0).position;
		dragObj = null;
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay(pos);
		if (Physics.Raycast(ray, out hit, 1000f, 1 << lay))
		{
			dragObj = hit.collider.gameObject;
		}
		if (dragObj == null)
		{
			return null;
		}
		if (dragObj.CompareTag(objTag))
		{
			return dragObj;
		}
		return null;
	}


	public void OnDropObj()
	{
		dragObj = null;
	}

	public void EventDragMove(ref GameObject obj)
	{
		Vector3 pos = Vector3.zero;
		pos = Input.GetTouch(0).position;
		// Clamping in pixels before converting keeps the object inside the screen range. The
		// object keeps its own z, so only x and y follow the finger.
		pos = new Vector2(Mathf.Clamp(pos.x, vMinScreenSize.x, vMaxScreenSize.x), Mathf.Clamp(pos.y, vMinScreenSize.y, vMaxScreenSize.y));
		Vector3 vMPos = Camera.main.ScreenToWorldPoint(pos);
		vMPos.z = obj.transform.position.z;
		obj.transform.position = vMPos;

	}

	public void EventDragAwayMove(ref GameObject obj)
	{
		Vector3 normal = Vector2.zero;
		float fOffset = 0;
		normal = new Vector2(1, 0);
		// Moves horizontally only, by twice the finger's step since the last frame: a 10 pixel
		// move right shifts local x by 20, then clamps.
		fOffset = (vCurrTouchPos.x - vLastTouchPos.x) * 2.0f;
		Vector3 vMPos = obj.transform.localPosition;
		vMPos += (1.0f) * fOffset * (normal);
		vMPos = new Vector2(Mathf.Clamp(vMPos.x, vMinScreenSize.x, vMaxScreenSize.x), Mathf.Clamp(vMPos.y, vMinScreenSize.y, vMaxScreenSize.y));
		vMPos.z = obj.transform.localPosition.z;
		obj.transform.localPosition = vMPos;
	}

	public void EventDragCameraMove()
	{
		Vector3 normal = Vector2.zero;
		float fOffset = 0;
		// The camera moves opposite to the finger at a 1:1 rate, so a finger moving right by 10
		// moves the camera left by 10.
		normal = new Vector2(-1, 0);
		fOffset = (vCurrTouchPos.x - vLastTouchPos.x);
		Vector3 vMPos = Camera.main.transform.localPosition;
		vMPos += (1.0f) * fOffset * (normal);
		vMPos = new Vector2(Mathf.Clamp(vMPos.x, vMinCameraSize.x, vMaxCameraSize.x), Mathf.Clamp(vMPos.y, vMinCameraSize.y, vMaxCameraSize.y));
		vMPos.z = Camera.main.transform.localPosition.z;
		Camera.main.transform.localPosition = vMPos;
	}

	public void DragVelocity(ref GameObject obj, bool isVerticla = false)
	{
		// Restarting cancels the previous glide, whose end-of-coroutine reset would then never
		// run.
		if (null != dragCor)
		{
			StopCoroutine(dragCor);
			dragCor = null;
			this.dragMove = false;
		}

		if (!obj)
		{
			return;
		}

		dragObj = obj;
		dragCor = DragCorVelocity(isVerticla);
		StartCoroutine(dragCor);
	}

	public Vector2 GetDeltaPos()
	{
		// Positive when the finger has moved left or down since the touch began.
		return (vBeginTouchPos - vCurrTouchPos);
	}
	public Vector2 GetDeltaPosPre()
	{
		return (vCurrTouchPos - vLastTouchPos);
	}
	IEnumerator DragCorVelocity(bool isVertical = false)
	{
		dragMove = true;
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		float fMoveDistance = 0.0f;
		float deltaTime = 0.0f;
		// Only the sign of the whole swipe is used: both +120 and -3 pixels give a starting speed
		// of 5 units per second, as +5 and -5.
		float deltaPos = isVertical ? vCurrTouchPos.y - vBeginTouchPos.y : vCurrTouchPos.x - vBeginTouchPos.x;
		vDeltaPos.x = vDeltaPos.y = Mathf.Sign(deltaPos) * 5;
		float fT = 0;
		float lastFrame = Time.realtimeSinceStartup;
		float currentFrame = Time.realtimeSinceStartup;
		float fFacotr = 1f;
		int nFpsRate = 60;
		Transform dragTrans = dragObj.transform;
		for (int i = 0; i < nFpsRate; i++)
		{
			currentFrame = Time.realtimeSinceStartup;
			deltaTime = (currentFrame - lastFrame) * Time.timeScale;
			// Speed goes from v toward -0.1v as fT climbs by 1/60 per step. With v = 5 it reaches
			// zero near fT 0.91, then reverses slightly until the last step.
			deltaPos = isVertical ? Mathf.Lerp(vDeltaPos.y, (-vDeltaPos.y * 0.1f), fT) : Mathf.Lerp(vDeltaPos.x, -vDeltaPos.x * 0.1f, fT);
			lastFrame = currentFrame;
			fT += 1.0f / nFpsRate;
			yield return wait;
			// Averages three frame-time estimates; the real-time one is scaled by timeScale, so
			// pausing the game also freezes the glide.
			deltaTime = (Time.deltaTime + Time.smoothDeltaTime + deltaTime) * 0.33333f;
			fMoveDistance = deltaPos * deltaTime;
			if (dragObj)
			{
				dragTrans.Translate(isVertical ? 0 : fMoveDistance * fFacotr, isVertical ? fMoveDistance * fFacotr : 0, 0);
			}
			else
			{
				// The object was destroyed or dropped during the glide: nothing is left to move.
				break;
			}


			// While the object stays inside the bounds on its moving axis the glide goes on; once
			// outside, it is clamped back and the glide ends.
			if (isVertical == false && (dragTrans.localPosition.x >= vMinScreenSize.x) && (dragTrans.localPosition.x <= vMaxScreenSize.x))
			{
				continue;
			}

			if (isVertical == true && ((dragTrans.localPosition.y >= vMinScreenSize.y) && (dragTrans.localPosition.y <= vMaxScreenSize.y)))
			{
				continue;
			}


			dragTrans.localPosition = new Vector3(Mathf.Clamp(dragTrans.localPosition.x, vMinScreenSize.x, vMaxScreenSize.x), Mathf.Clamp(dragTrans.localPosition.y, vMinScreenSize.y, vMaxScreenSize.y), dragTrans.localPosition.z);
			break;
		}

		// Runs only when the loop ends by itself; cancelled glides are reset by their callers
		// instead.
		dragObj = null;
		dragCor = null;
		dragMove = false;
	}
}
