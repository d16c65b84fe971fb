/*
 * Drops the blocks of one randomly chosen set, one block per call, and restores them between
 * rounds. InitiateBlocks returns the previous set to the heights it saved, picks a new set,
 * records that set's heights and hides its higher-index blocks. Drop then shows the block at the
 * given loop index and moves it 11 units down. Normal blocks move with a short tween, while blocks
 * tagged kill move instantly and run a lightning coroutine. One blur object and one tutorial
 * marker are reparented onto each dropped block, and debugNoDrop skips the moving and hiding.
 */
using System.Collections;
using System.Collections.Generic;
using Thinksquirrel.Utilities;
using UnityEngine;

public class Dropper : MonoBehaviour
{
    public int dropFreq = 1;

    public GameObject[] Blocks, Blocks1, Blocks2, BlocksObjs;

    private float[] positions;
    
    public bool debugNoDrop;

    private GameObject[] _curBlock;

    public GameObject blockBlur, tutorial;


    public void InitiateBlocks()
    {
        List<GameObject[]> blockArrs = new List<GameObject[]>();
        if (!debugNoDrop)
        {
            for (int i = 0; i < BlocksObjs.Length; i++)
            {
                BlocksObjs[i].transform.position = new Vector3(1.3f, 9f, 8.5f);
                BlocksObjs[i].SetActive(false);
            }
        }

        blockArrs.Add(Blocks);
        blockArrs.Add(Blocks1);

        // This moves the old set back up by undoing its 11-unit drops; positions still holds that
        // old set's heights at this point.
        if (_curBlock != null && _curBlock.Length > 0 && !debugNoDrop)
        {
            for (int i = 0; i < _curBlock.Length; i++)
            {
                _curBlock[i].transform.position = new Vector3(_curBlock[i].transform.position.x, positions[i],
                    _curBlock[i].transform.position.z);
            }
        }


        // With integer bounds, Random.Range excludes the maximum, so index is 0 or 1; BlocksObjs
        // is indexed with the same value, so it needs at least two entries.
        var index = Random.Range(0, blockArrs.Count);

        BlocksObjs[index].SetActive(true);

        _curBlock = blockArrs[index];
        

        if (!debugNoDrop)
        {
            positions = new float[_curBlock.Length];
            for (int i = 0; i < _curBlock.Length; i++)
            {
                // Only blocks from index 4 up are hidden here; blocks 0 to 3 keep whatever active
                // state they had.
                if (i > 3)
                {
                    _curBlock[i].SetActive(false);
                }

                positions[i] = _curBlock[i].transform.position.y;
            }
        }
    }



    public void Drop(int loopNum)
    {
        dropBlock(loopNum);
    }

    private void dropBlock(int block)
    {
        // A loop number at or past the set's length drops nothing, for example loop 6 on a
        // six-block set.
        if (_curBlock.Length <= block || debugNoDrop)
        {
            return;
        }

        tutorial.SetActive(false);

        _curBlock[block].SetActive(true);
        if (_curBlock[block].tag == "kill")
        {
            _curBlock[block].transform.GetChild(1).gameObject.SetActive(true);
            _curBlock[block].transform.GetChild(3).gameObject.SetActive(true);
            _curBlock[block].transform.position = new Vector3(_curBlock[block].transform.position.x,
                _curBlock[block].transform.position.y - 11, _curBlock[block].transform.position.z);

            StartCoroutine(lightningStrike(block));
        }
        else
        {
            blockBlur.transform.parent = _curBlock[block].transform;
            blockBlur.transform.localPosition = Vector3.zero;
            blockBlur.SetActive(true);

            LeanTween.moveY(_curBlock[block], _curBlock[block].transform.position.y - 11f, 0.2f)
                    .setOnComplete(() =>
                    {
                        shake();
                        LeanTween.cancel(_curBlock[block]);
                    });

            

            AudioController.Play("impact", _curBlock[block].transform);
        }

        // The marker follows each drop while tutorialInt is 4 or less, and each such drop raises
        // it, so the marker stops after the drop that takes the counter past 4.
        if (GameManager.Instance.tutorialInt <= 4)
        {
            tutorial.SetActive(true);
            GameManager.Instance.tutorialInt++;
            tutorial.transform.parent = _curBlock[block].transform;
            tutorial.transform.localPosition = Vector3.zero;
        }
        else
        {
            tutorial.SetActive(false);
        }
    }

    IEnumerator lightningStrike(int _block) // Lightning Blocks
    {
        // The block is kept, so a new round's set does not take the rest of the strike.
        GameObject block = _curBlock[_block];
        AudioController.Play("lightning", block.transform);
        
        block.transform.GetChild(4).gameObject.SetActive(true);

        yield return new WaitForSeconds(0.3f);

        block.transform.GetChild(3).gameObject.SetActive(false);

        LeanTween.color(
                block.transform.GetChild(1).gameObject,
                new Color(1f, 1f, 1f, 0), 2f)
            .setEase(LeanTweenType.easeOutCubic).setOnComplete(() =>
            {
                block.transform.GetChild(1).gameObject.SetActive(false);
                LeanTween.cancel(block.transform.GetChild(1).gameObject);
                block.transform.GetChild(4).gameObject.SetActive(false);
            });
    }

    private void shake()
    {
        if (PlayerPrefs.GetInt("Shake", 1) == 1)
        {
            CameraShake.ShakeAll();
        }

        // After impact the blur is squashed to zero height; resetBlur then detaches it and
        // restores the scale it needs for the next drop.
        LeanTween.scaleY(blockBlur, 0, 0.2f).setEase(LeanTweenType.easeInCubic).setOnComplete(resetBlur);
    }

    void resetBlur()
    {
        blockBlur.SetActive(false);
        blockBlur.transform.parent = null;
        blockBlur.transform.localScale = new Vector3(0.629534f, 0.629534f, 0.629534f);
    }
}
