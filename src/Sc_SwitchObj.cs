/*
 * Cycles the children of switchGroup, showing one at a time and switching every switchTime
 * seconds; with a single child it blinks that child off and on instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sc_SwitchObj : MonoBehaviour
{
    public GameObject switchGroup;
    public float switchTime = 0.5f;

    private List<GameObject> lstSwitch;
    private IEnumerator switchCor;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        if (lstSwitch == null)
        {
            lstSwitch = new List<GameObject>();
            foreach (Transform child in switchGroup.transform)
            {
                lstSwitch.Add(child.gameObject);
            }
        }
        switchCor = (lstSwitch.Count == 1) ? SwitchCorOnlyObj() : SwitchCor();
        StartCoroutine(switchCor);
    }


    private IEnumerator SwitchCor()
    {
        int onIndex = 0;
        WaitForSeconds wait = new WaitForSeconds(switchTime);
        while (true)
        {
            // With three children, the first step hides 0 and shows 1, the next hides 1 and shows
            // 2, and the third hides 2 and shows 0 again.
            lstSwitch[onIndex++].SetActive(false);
            onIndex %= lstSwitch.Count;
            lstSwitch[onIndex].SetActive(true);
            yield return wait;
        }
    }

    private IEnumerator SwitchCorOnlyObj()
    {
        WaitForSeconds wait = new WaitForSeconds(switchTime);
        while (true)
        {
            lstSwitch[0].SetActive(false);
            yield return wait;
            lstSwitch[0].SetActive(true);
            yield return wait;
        }
    }
}
