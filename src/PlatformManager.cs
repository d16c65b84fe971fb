/*
 * Lays out a track of randomly chosen, randomly sized segments ahead of the player and replaces
 * the oldest one once the player passes it. A queue holds the live segments in placement order,
 * and _nextPosition marks where the next one starts. Start fills the queue with placeholders and
 * then recycles each of them to lay out the first stretch.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformManager : MonoBehaviour
{
    public GameObject StartPiecePrefab;
    public GameObject[] Segments;
    public int NumberOfObjects;
    public float RecycleOffset;

    public Vector3 StartPosition;
    public Vector3 MinGap;
    public Vector3 MaxGap;

    private Vector3 _nextPosition;
    private Queue<Transform> _objectQueue;
    private GameObject _startPiece;

    void Start()
    {
        _nextPosition = StartPosition;
        _objectQueue = new Queue<Transform>(NumberOfObjects);
        Vector3 realStart = _nextPosition;
        // The start piece is centred half its depth forward, so its back edge sits at
        // StartPosition; the first segment begins one full depth plus a random gap later.
        realStart.z += StartPiecePrefab.transform.localScale.z * 0.5f;
        _nextPosition += new Vector3(Random.Range(MinGap.x, MaxGap.x),
            Random.Range(MinGap.y, MaxGap.y),
            Random.Range(MinGap.z, MaxGap.z) + StartPiecePrefab.transform.localScale.z);
        _startPiece = GameObject.Instantiate(StartPiecePrefab, realStart, Quaternion.identity);

        for (int i = 0; i < NumberOfObjects; i++)
        {
            _objectQueue.Enqueue(GameObject.Instantiate(StartPiecePrefab,
                new Vector3(0, 0, -100),
                Quaternion.identity).transform);
        }
        for (int i = 0; i < NumberOfObjects; i++)
        {
            Recycle();
        }
    }

    void Update()
    {
        if (_startPiece)
        {
            if (_startPiece.transform.localPosition.z + RecycleOffset < Player.distanceTravelled)
            {
                GameObject.Destroy(_startPiece);
                _startPiece = null;
            }
        }
        // Only the queue head is tested, so at most one segment is replaced per frame.
        if (_objectQueue.Peek().transform.localPosition.z + RecycleOffset < Player.distanceTravelled)
        {
            Recycle();
        }
    }

    private void Recycle()
    {
        GameObject objectToSpawn = Segments[Random.Range(0, Segments.Length)];

        // The oldest object is destroyed and a new instance is made, because the chosen prefab may
        // differ from the old one.
        Transform t = _objectQueue.Dequeue();

        GameObject.Destroy(t.gameObject);
        t = GameObject.Instantiate(objectToSpawn, Vector3.zero, Quaternion.identity).transform;

        Segment segment = t.GetComponent<Segment>();

        Vector3 scale = new Vector3(
            Random.Range(segment.MinSize.x, segment.MaxSize.x),
            Random.Range(segment.MinSize.y, segment.MaxSize.y),
            Random.Range(segment.MinSize.z, segment.MaxSize.z));
        Vector3 pos = _nextPosition;
        // Positions are centres, so half the scale is added to put the segment's bottom and back
        // edge at _nextPosition: a depth of 10 at z 50 gives a centre at 55.
        pos.y += scale.y * 0.5f;
        pos.z += scale.z * 0.5f;

        t.localScale = scale;
        t.localPosition = pos;

        _objectQueue.Enqueue(t);
        _nextPosition += new Vector3(Random.Range(MinGap.x, MaxGap.x),
            Random.Range(MinGap.y, MaxGap.y),
            Random.Range(MinGap.z, MaxGap.z) + scale.z);
        // Keeps the next height inside this segment's MinY to MaxY band, one MaxGap.y in from the
        // edge it crossed.
        if (_nextPosition.y < segment.MinY)
        {
            _nextPosition.y = segment.MinY + MaxGap.y;
        }
        else if (_nextPosition.y > segment.MaxY)
        {
            _nextPosition.y = segment.MaxY - MaxGap.y;
        }
    }
}
