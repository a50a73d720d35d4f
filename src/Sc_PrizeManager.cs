/*
 * Shows the sticker books, each child of BookGroup being a book whose StickerGroup and
 * CollectGroup hold matching children. Per-sticker state from Sc_SceneManager decides which of
 * each pair is visible. One book is active at a time, and the next and previous methods cycle
 * through them. A new sticker reported by SetStickerInfo opens its book and plays a
 * grow-and-shrink animation, with isAni blocking touches until it ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Sc_PrizeManager : Sc_BaseFW {
	#region Variable
	private const float fTransScaleTime = 0.01f;

	private int nCurrentStickerIndex = -1;
	private int nActivePrizeBook = -1;
	private bool isAni = false;
	
	private List<GameObject> lstBook = null;

	private GameObject effect;
	#endregion

	#region Unity_CallBack_Function
	#endregion

	#region Override_Function
	public override void Init()
	{
		ResetFW();
	}

	public override void ResetFW()
	{
		Transform tBookGroup = GameObject.Find("BookGroup").transform;

		lstBook = new List<GameObject>();

		foreach (Transform t in tBookGroup)
		{
			lstBook.Add(t.gameObject);

			Transform tSticker = t.Find("StickerGroup");
			Transform tCollect = t.Find("CollectGroup");
			// GetPrizeState must return at least this many entries and CollectGroup must have as
			// many children; sticker i shows when collected, its placeholder otherwise.
			int nIndex = tSticker.childCount;

			List<bool> lstState = Sc_SceneManager.Instance.GetPrizeState(t.gameObject.name);

			for(int i = 0; i < nIndex; i++)
			{
				tSticker.GetChild(i).gameObject.SetActive(lstState[i]);
				tCollect.GetChild(i).gameObject.SetActive(!lstState[i]);
			}
		}

		foreach(GameObject go in lstBook)
		{
			go.SetActive(false);
		}

		Sc_SceneManager.Instance.SetStickerInfo(out nActivePrizeBook, out nCurrentStickerIndex);

		effect = GameObject.Find ("Effect");
		effect.SetActive (false);
		// -1 means no new sticker, so the book at index 3 opens; this needs at least four books.
		if (nCurrentStickerIndex == -1) {
			lstBook[3].SetActive(true);
			nActivePrizeBook = 3;
		}
		else {
			lstBook[nActivePrizeBook].SetActive(true);

			GameObject go = lstBook[nActivePrizeBook].transform.Find("StickerGroup").GetChild(nCurrentStickerIndex).gameObject;
			effect.transform.position = go.transform.position;
			effect.SetActive(true);

			StartCoroutine(AniCorTransScale(go, 1.5f));
		}

		nCurrentStickerIndex = -1;
	}

	public override void TouchBeganEvent()
	{
		if (isAni) {
			return;
		}

		// With no stickers, a touch that hits no object opens the prize popup; Random.Range(1, 5)
		// picks clip 1 to 4.
		if (Sc_SceneManager.Instance.GetStickerCount() == 0) {
			dragObj = Sc_SceneManager.Instance.inputManager.OnClickObj();

			if (dragObj)
			{
				return;
			}

			if (Sc_SceneManager.Instance.GetStickerCount() == 0) {
				eventController.PlayAudio(Random.Range(1, 5));
				Sc_PopupController.Instance.ActivePopupByName ("PopupPrize");
			}
		}
		
		dragObj = Sc_SceneManager.Instance.inputManager.OnClickObj2DByTag("Sticker");
		
		if (!dragObj)
		{
			return;
		}
		
		// A touched placeholder in CollectGroup opens the prize popup; a collected sticker bounces
		// to 1.1 times its size.
		if (dragObj.transform.parent.name.Equals("CollectGroup")) {
			eventController.PlayAudio(Random.Range(1, 5));
			Sc_PopupController.Instance.ActivePopupByName("PopupPrize");
		} else {
			eventController.PlayAudio(Random.Range(1, 5));
			StartCoroutine (AniCorTransScale(dragObj, 1.1f));
		}
		
	}

	public override void TouchEndedEvent()
	{

	}
	#endregion

	#region Custom_Function
	public void NextPrizeBook()
	{
        eventController.PlayAudio(0);

        lstBook[nActivePrizeBook].SetActive(false);

		// Wraps forward: with four books, index 3 goes to 0; PrePrizeBook wraps 0 to Count - 1.
		nActivePrizeBook = (nActivePrizeBook + 1) % lstBook.Count;

		lstBook[nActivePrizeBook].SetActive(true);
	}

	public void PrePrizeBook()
	{
        eventController.PlayAudio(0);

        lstBook[nActivePrizeBook].SetActive(false);
		
		nActivePrizeBook = (nActivePrizeBook - 1) < 0 ? lstBook.Count - 1 : (nActivePrizeBook - 1);
		
		lstBook[nActivePrizeBook].SetActive(true);
	}

	private IEnumerator AniCorTransScale(GameObject obj, float scaleFactor)
	{
		isAni = true;
		
		WaitForSeconds wsWait	= new WaitForSeconds (fTransScaleTime);
		Transform tempTrans		= obj.transform;
		Vector3 vTargetScale	= tempTrans.localScale;

		effect.transform.position = tempTrans.position;
		effect.SetActive (true);
		effect.GetComponent<Animator> ().Rebind ();
		effect.GetComponent<Animator> ().Play ("comm_effect_01");

		float fT = 0;
		// The interpolation factor rises 0.1 per 0.01 s wait, so the scale nears the target in
		// about ten steps; the second loop returns it to the scale captured at the start.
		while (fT <= 1f)
		{
			tempTrans.localScale = Vector3.Slerp (tempTrans.localScale, vTargetScale * scaleFactor, fT);
			
			fT += 0.1f;
			yield return wsWait;
		}
		fT = 0;
		scaleFactor = 1f;
		while (fT <= 1f)
		{
			tempTrans.localScale = Vector3.Slerp (tempTrans.localScale, vTargetScale*scaleFactor, fT);
			
			fT += 0.1f;
			yield return wsWait;
		}

		isAni = false;
	}
	#endregion
}
