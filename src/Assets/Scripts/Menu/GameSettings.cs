/*
 * Keeps volume, screen shake and vibration as static properties backed by one lazily loaded
 * instance. That instance is read from settings.json in the persistent data folder on first access
 * and written back only when Save is called.
 */
using UnityEngine;
using TinyJSON;
using System.IO;

public class GameSettings {
	/// <summary>
	/// TinyJSON serializes the private fields marked Include.
	/// </summary>
	[Include]
	float _masterVolume;
	[Include]
	float _screenShake;
	[Include]
	float _vibration;

	[Exclude]
	static GameSettings _instance;

	/// <summary>
	/// Every setting defaults to 1 when no saved file exists.
	/// </summary>
	public GameSettings() {
		_masterVolume = 1f;
		_screenShake = 1f;
		_vibration = 1f;
	}

	public static float MasterVolume {
		get {
			return Instance._masterVolume;
		}
		set {
			Instance._masterVolume = value;
		}
	}

	public static float ScreenShake {
		get {
			return Instance._screenShake;
		}
		set {
			Instance._screenShake = value;
		}
	}

	public static float Vibration {
		get {
			return Instance._vibration;
		}
		set {
			Instance._vibration = value;
		}
	}

	static GameSettings Instance {
		get {
			if(_instance == null) {
				Load();
			}
			return _instance;
		}
	}

	static GameSettings Load() {
		string filePath = GetPreferencesPath();

		if(File.Exists(filePath)) {
			_instance = JSON.Load(File.ReadAllText(filePath)).Make<GameSettings>();
		}
		else {
			_instance = new GameSettings();
		}

		return _instance;
	}

	public static void Save() {
		// Nothing is written if no setting has been read or set yet.
		if(_instance == null) {
			return;
		}

		string fileString = JSON.Dump(_instance, EncodeOptions.PrettyPrint);
		string filePath = GetPreferencesPath();

		File.WriteAllText(filePath, fileString);
	}

	static string GetPreferencesPath() {
		return Path.Combine(Application.persistentDataPath, "settings.json");
	}
}
