/*
 * Defines two serializable holders for text: one tracks a translation result, the other carries
 * text plus optional timing, capture and animation data.
 */
using UnityEngine;
using System;

[System.Serializable]
public class TextAnimationsCodes
{
    public string text;
    public string animationsCodes;
    public string translateError;
    /// <summary>
    /// Starts false. The constructor sets only text, leaving animationsCodes and translateError
    /// null.
    /// </summary>
    public bool isDone = false;

    public TextAnimationsCodes(string text)
    {
        this.text = text;
    }
}

[System.Serializable]
/// <summary>
/// Text to translate item that can hold additional data.
/// </summary>
public class SignItem
{
    public string text;
    public float maxTime;
    public bool capture;
    public int waitMs;
    public string animationsCodes;
    /// <summary>
    /// Every constructor sets this from DateTime.Now, in local time, so it records when the item
    /// was made.
    /// </summary>
    public DateTime createdAt;

    public SignItem(string text)
    {
        this.text = text;
        this.createdAt = DateTime.Now;
    }

    public SignItem(string text, float maxTime)
    {
        this.text = text;
        this.maxTime = maxTime;
        this.createdAt = DateTime.Now;
    }

    public SignItem(string text, bool capture)
    {
        this.text = text;
        this.capture = capture;
        this.createdAt = DateTime.Now;
    }

    /// <summary>
    /// An int argument picks this overload rather than the float one, so a max time is passed as a
    /// float.
    /// </summary>
    public SignItem(string text, int waitMs)
    {
        this.text = text;
        this.waitMs = waitMs;
        this.createdAt = DateTime.Now;
    }

    /// <summary>
    /// A string second argument selects this overload, which stores animation codes instead of
    /// timing.
    /// </summary>
    public SignItem(string text, string animationsCodes)
    {
        this.text = text;
        this.animationsCodes = animationsCodes;
        this.createdAt = DateTime.Now;
    }

    public SignItem(string text, float maxTime, bool capture)
    {
        this.text = text;
        this.maxTime = maxTime;
        this.capture = capture;
        this.createdAt = DateTime.Now;
    }

    /// <summary>
    /// Fields a constructor does not take keep their defaults: zero, false or null.
    /// </summary>
    public SignItem(string text, float maxTime, bool capture, int waitMs)
    {
        this.text = text;
        this.maxTime = maxTime;
        this.capture = capture;
        this.waitMs = waitMs;
        this.createdAt = DateTime.Now;
    }
}
