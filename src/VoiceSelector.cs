/*
 * Keeps a fixed list of voices and an index into it, kept in step with the app state's stored
 * voice id. Each selection method picks the first voice matching a gender, id or name and goes
 * through SetVoiceIndex. That method notifies the app state only when the id differs. A search
 * with no match leaves the index unchanged.
 */
using System.Collections.Generic;

public class VoiceSelector {
	public class Voice {
		public string name;
		public string id;
		public enum Gender {Male, Female};
		public Gender gender;
		
		public Voice(string voiceName, string voiceId, Gender voiceGender) {
			name = voiceName;
			id = voiceId;
			gender = voiceGender;
		}
		
		public bool Male() {
			return gender == Gender.Male;
		}
		
		public bool Female() {
			return gender == Gender.Female;
		}
	}

	/// <summary>
	/// Starts at 0, so the first list entry is selected when the stored id matches none.
	/// </summary>
	private int voiceIndex;
	
	private List<Voice> voices;
	
	private GiraffeAppState mAppState;
	
	public VoiceSelector(GiraffeAppState appState) {
		mAppState = appState;
		// fill up list
		FillVoicesList();
		
		// Syncs the index to the voice already stored in the app state, or keeps 0 if none
		// matches.
		SelectVoiceID(mAppState.VoiceID());
	}
	
	public List<Voice> Voices {
		get {
			return voices;
		}
	}
	
	public Voice GetSelectedVoice() {
		// Re-syncs first, so a voice changed through the app state elsewhere is what gets
		// returned.
		SelectVoiceID(mAppState.VoiceID());
		
		return voices[voiceIndex];
	}
	
	public void SelectFirstGenderVoice(Voice.Gender g) {
		for (var i = 0; i < voices.Count; i++) {
			if (voices[i].gender == g) {
				SetVoiceIndex(i);
				return;
			}
		}
	}
	
	public void SelectVoiceID(string voiceID) {
		for (var i = 0; i < voices.Count; i++) {
			if (voices[i].id == voiceID) {
				SetVoiceIndex(i);
				return;
			}
		}
	}

	public void SelectVoiceByName(string voiceName) {
		for (var i = 0; i < voices.Count; i++) {
			if (voices[i].name == voiceName) {
				SetVoiceIndex(i);
				return;
			}
		}
	}
	
	/// <summary>
	/// The index is not range-checked; reading voices[index] throws for values outside the list.
	/// </summary>
	public void SetVoiceIndex(int index) {
		voiceIndex = index;
		if (mAppState.VoiceID() != voices[index].id) {
			mAppState.OnVoiceChanged(voices[index].id);
		}
	}

	private void FillVoicesList() {
		voices = new List<Voice>();
		voices.Add(new Voice("Peter", "usenglishmale", Voice.Gender.Male));
		voices.Add(new Voice("David", "usenglishmale2", Voice.Gender.Male));
		voices.Add(new Voice("Liam", "ukenglishmale", Voice.Gender.Male));
		voices.Add(new Voice("Hiro", "jpjapanesemale", Voice.Gender.Male));
		voices.Add(new Voice("Emma", "usenglishfemale", Voice.Gender.Female));
		voices.Add(new Voice("Zoe", "ukenglishfemale", Voice.Gender.Female));
		voices.Add(new Voice("Akiko", "jpjapanesefemale", Voice.Gender.Female));
		voices.Add(new Voice("Kylie", "auenglishfemale", Voice.Gender.Female));
	}
};
