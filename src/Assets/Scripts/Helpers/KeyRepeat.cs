/*
 * Turns per-frame key states into press events with auto-repeat: a fresh press fires at once, and
 * once the key has been held longer than HoldThreashold it fires every Interval seconds.
 * GetKeyDown must be called once per frame, because it adds Time.deltaTime on each call.
 */
using System;
using UnityEngine;

/// <summary>
/// キーリピートのクラス
/// </summary>
public class KeyRepeat
{
    /// <summary>
    /// キーリピートの台数検知開始時間
    /// </summary>
    private static readonly float HoldThreashold = 0.5f;

    /// <summary>
    /// キーリピートの間隔
    /// </summary>
    private static readonly float Interval = 0.15f;

    /// <summary>
    /// 経過時間
    /// </summary>
    private float _timeHold = 0;

    /// <summary>
    /// 経過時間固定用の変数
    /// </summary>
    private float _intervalCouter = Single.MaxValue;

    /// <summary>
    /// 最初の押す・離す検知はGetKeyDown
    /// 次からはGetKeyで検知して一定間隔ごとに押されたものとして演算
    /// </summary>
    public bool GetKeyDown(bool getKeyDown, bool getKey)
    {
        if (getKeyDown)
        {
            return true;
        }
        if (getKey)
        {
            this._timeHold += Time.deltaTime;
        }
        else
        {
            this._timeHold = 0;
        }

        var ret = false;
        if (HoldThreashold < this._timeHold)
        {
            // Begins at Single.MaxValue, so the first frame past the threshold fires at once;
            // releasing the key resets only _timeHold, not this counter.
            _intervalCouter += Time.deltaTime;

            if (Interval < _intervalCouter)
            {
                _intervalCouter = 0;
                ret = true;
            }
        }

        return ret;
    }
}
