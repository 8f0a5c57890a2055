using System;
using UnityEngine;

/// <summary>
/// Represents a Text To Speech Implementation across multiple platforms
/// </summary>
public interface ITextToSpeechImpl {

    /// <summary>
    /// Gets or sets the speech rate.
    /// </summary>
    /// <value>The speech rate.</value>
    float SpeechRate { get; set; }

    /// <summary>
    /// Gets or sets the pitch.
    /// </summary>
    /// <value>The pitch.</value>
    float Pitch { get; set; }

    /// <summary>
    /// Gets or sets the volume.
    /// </summary>
    /// <value>The volume.</value>
    float Volume { get; set; }

    /// <summary>
    /// Read aloud the specified stringToSpeak by using a TTS engine.
    /// </summary>
    /// <param name="stringToSpeak">String to speak.</param>
    void Speak(String stringToSpeak, String localeId);

    /// <summary>
    /// Determines whether is TTS available on the current system.
    /// </summary>
    /// <returns><c>true</c> if this instance is available; otherwise, <c>false</c>.</returns>
    bool IsAvailable();
}
