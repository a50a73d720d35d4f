/*
 * Builds a trail from positions fed to AddPoint, giving each accepted point both a LineRenderer
 * vertex and an instantiated marker object. The marker list, the line's position count and
 * nPointCount grow and shrink together, index for index, which is why the removal methods shift
 * the line positions to match. ChangeLineMode switches between showing the line and showing the
 * markers. Start has to run before the other methods, as it fetches the line and creates the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sc_DrawPoint : MonoBehaviour
{
    const float fMinDistance = 0.05f;
    const float fMaxDistance = 0.2f;

    float fScaleFactor = 100.0f;
    LineRenderer line = null;
    List<PointInfo?> lstPoint = null;
    int nPointCount = 0;

    public GameObject pointObj = null;
    bool isLineMode = false;


    // Use this for initialization
    void Start()
    {
        // Already set up, so a second call keeps the existing points.
        if (line != null && lstPoint != null)
            return;

        line = GetComponent<LineRenderer>();
        line.enabled = false;

        lstPoint = new List<PointInfo?>();
    }

    public void ChangeLineMode()
    {
        isLineMode = !isLineMode;

        if (isLineMode)
        {
            line.enabled = true;
            for (int i = 0; i < nPointCount; i++)
            {
                lstPoint[i].Value.obj.SetActive(false);
            }
        }
        else
        {
            line.enabled = false;
            for (int i = 0; i < nPointCount; i++)
            {
                lstPoint[i].Value.obj.SetActive(true);
            }
        }
    }

    public void SetScaleFactor(float factor)
    {
        fScaleFactor = factor;
    }

    /// <summary>
    /// The first point is always taken. A later one must lie strictly between 0.05 and 0.2 units
    /// from the last marker: with the last at (0,0,0), (0.1,0,0) is added while (0.03,0,0) and
    /// (0.3,0,0) are dropped.
    /// </summary>
    public void AddPoint(Vector3 pos)
    {
        if (nPointCount == 0)
        {
        }
        else
        {
            //이전 포인트와 현제 포인트 간의 거리를 구한다.
            float fDistance = Vector3.Distance(lstPoint[nPointCount - 1].Value.obj.transform.position, pos);
            //거리간격이 최소 범위보다 작은경우 넘긴다
            if (fDistance <= fMinDistance)
                return;
            //거리간격이 최대 범위보다 큰경우 넘긴다
            else if (fDistance >= fMaxDistance)
                return;
        }

        line.positionCount++;
        line.SetPosition(line.positionCount - 1, pos);

        PointInfo point;
        point.obj = Instantiate(pointObj);
        point.obj.transform.position = pos;
        // Marker size is the NGUI root's scale times fScaleFactor, which is 100 unless
        // SetScaleFactor changed it.
        point.obj.transform.localScale = NGUITools.GetRoot(gameObject).transform.localScale * fScaleFactor;
        lstPoint.Add(point);

        // In line mode the new marker starts hidden to match the others.
        if (isLineMode)
        {
            lstPoint[nPointCount].Value.obj.SetActive(false);
        }

        nPointCount++;
    }

    public void RemovePoint(ref PointInfo point)
    {
        GameObject destObj = point.obj;
        int index = lstPoint.IndexOf(point);
        lstPoint.Remove(point);
        Destroy(destObj);
        // The line positions after the removed point move down one place, so the line stays in
        // step with the list.
        for (int i = index; i < line.positionCount - 1; i++)
        {
            line.SetPosition(i, line.GetPosition(i + 1));
        }
        line.positionCount--;
        nPointCount--;
    }

    /// <summary>
    /// Indexes outside the list are ignored.
    /// </summary>
    public void RemovePointByIndex(int index)
    {
        if (index < 0 || index >= lstPoint.Count)
            return;

        GameObject destObj = lstPoint[index].Value.obj;
        lstPoint.RemoveAt(index);
        Destroy(destObj);
        for (int i = index; i < line.positionCount - 1; i++)
        {
            line.SetPosition(i, line.GetPosition(i + 1));
        }
        line.positionCount--;
        nPointCount--;
    }

    public int GetPointCount()
    {
        return nPointCount;
    }

    public PointInfo? GetPointInfo(int index)
    {
        if (index < 0 || index >= lstPoint.Count)
            return null;

        return lstPoint[index];
    }

    
}
