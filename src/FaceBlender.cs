/*
 * Drives facial animation by treating each face clip as a frozen pose, where one activation value
 * picks both the sampled time and the blend weight. Setup registers the named clips it finds into
 * a collection keyed by lowercase name, and gives each one a bone mask and a per-type weight
 * multiplier. Callers queue timed activation commands for speech visemes, expressions and stops.
 * Each frame, Update advances and prunes the queue, runs the OnUpdateClip hook, then turns all
 * activations into weights, sharing the weight evenly among active clips. LateUpdate applies head
 * scaling, resizes the head collider when the scaling changes, and runs OnLateUpdateClip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[AddComponentMenu("Ixterex/Character/FaceBlender")]
public class FaceBlender : MonoBehaviour
{
	//------------------------- FaceBlendClip
	public class FaceBlendClip
	{
		public enum ClipType
		{
			VISEME,
			FACIAL_EXPRESSION,
			BROW_MOVEMENT,
			EYE_MOVEMENT,
			BLINK
		}
		
		public string name;
		public AnimationState state;
		public float mWeightMultiplier;
		public float mActivation;
		public UnityEngine.GameObject mParent;
		public ClipType mClipType;
		/// <summary>
		/// Set by AssignWeights the first time it finds this clip at zero activation with leftover
		/// weight; once set, later passes force the clip's weight to 0.
		/// </summary>
		public bool unactivated;
		public FaceBlendClip()
		{
			unactivated = false;
			mActivation = 0;
			mWeightMultiplier = 1.0f;
		}
		
		/// <summary>
		/// Freezes the clip (speed 0) at a normalizedTime equal to the activation, so 0.5 samples
		/// the pose halfway through the clip. Zero maps to weight 0.01 rather than 0, leaving
		/// residual weight that AssignWeights clears over its next one or two passes. The weight
		/// set here is unscaled; AssignWeights rescales it with the multiplier.
		/// </summary>
		public void SetActivation(float activation)
		{
			state.enabled = true;
			if (activation == 0.0f)
			{
				state.weight = 0.01f;	
			}
			else
			{
				state.weight = activation;
			}
			state.blendMode = AnimationBlendMode.Blend;
			state.normalizedTime = activation;
			state.speed = 0;
			this.mActivation = activation;
		}
		
		/// <summary>
		/// Scales by the per-type multiplier: a viseme at multiplier 0.015 given 0.5 gets weight
		/// 0.0075. GetWeight divides the multiplier back out, so the debug slider shows the
		/// unscaled value.
		/// </summary>
		public void AssignWeight(float w)
		{
			state.weight = mWeightMultiplier * w;
		}
		
		public float GetWeight()
		{
			return state.weight / mWeightMultiplier;
		}
		
		
		//-------------- Mixing Transforms---------------------------
		
		Transform FindBoneTransform(string bone)
		{
			// Paths are relative to the character root under skullBase. An empty bone name returns
			// the skull base itself, and a path that doesn't exist yields null from
			// Transform.Find.
			string path = FaceBlender.skullBase;
			if (bone.Length > 0)
			{
				path = path + "/" + bone;
			}
			Transform boneTransform = mParent.transform.Find(path);
			return boneTransform;
		}
		
		void AddMixTransform(string groupName,string alternateGroupName)
		{
			// Tries the primary bone path and falls back to the alternate only when one is given,
			// so either rig naming works; if neither exists, the clip gets no mask for that group.
			Transform t = FindBoneTransform(groupName);
			if (t == null && alternateGroupName.Length>0)
			{
				t = FindBoneTransform(alternateGroupName);	
			}
			if (t != null)
			{
				state.AddMixingTransform(t);	
			}
			
		}
		
		/// <summary>
		/// Restricts the clip to its type's bone groups and sets the multiplier that AssignWeight
		/// uses. Must run after state, name and mParent are set, since it reads all three.
		/// </summary>
		public void AssignMixingTransforms()
		{
			switch(mClipType)
			{
				case ClipType.VISEME:
				{
					AddMixTransform("visemes_grpJnt","mouth_gr");	
					
					mWeightMultiplier = 0.015f;
					break;
				}
				case ClipType.FACIAL_EXPRESSION:
				{
					AddMixTransform("visemes_grpJnt","mouth_gr");	
					AddMixTransform("eyes_grpJnt","eyes_gr");	
					
					mWeightMultiplier = 0.01f;
					break;
				}
				case ClipType.BROW_MOVEMENT:
				{
						
					// The side comes from the first letter of the clip name, so "LBrowUp" masks
					// left-side bones. A name with neither prefix logs a warning, gets no mask and
					// keeps multiplier 1.
					if (name.StartsWith("L"))
					{
						AddMixTransform("eyes_gr/brow","eyes_grpJnt/brow_01");	
						AddMixTransform("eyes_gr/l_brow_a","eyes_grpJnt/l_brow_01");	
						AddMixTransform("eyes_gr/l_brow_b",string.Empty);	
						AddMixTransform("eyes_gr/l_eye_lid_lower","eyes_grpJnt/l_eyelidDown_01");	
						AddMixTransform("eyes_gr/l_eye_lid_upper",string.Empty);	
					
						mWeightMultiplier = 0.01f;
					}
					else
					if (name.StartsWith("R"))
					{
						AddMixTransform("eyes_gr/brow","eyes_grpJnt/brow_01");	
						AddMixTransform("eyes_gr/r_brow_a","eyes_grpJnt/r_brow_01");	
						AddMixTransform("eyes_gr/r_brow_b",string.Empty);	
						AddMixTransform("eyes_gr/r_eye_lid_lower","eyes_grpJnt/r_eyelidDown_01");	
						AddMixTransform("eyes_gr/r_eye_lid_upper",string.Empty);	
					
						mWeightMultiplier = 0.01f;
					}
					else
					{
						Debug.LogWarning("Brow Movement not associated with left or right side:"+name);
					}
					break;
				}
				case ClipType.BLINK:
				{
					// Masks every direct child of eyes_gr except brow bones. A name starting with
					// R or L keeps only children prefixed r_ or l_, while "Blink", which has no
					// side, keeps all of them.
					Transform eyes = FindBoneTransform("eyes_gr");
					
					string eyeSide = string.Empty;
					if (name.StartsWith("R"))
					{
						eyeSide = "r_";
					}
					else
					if (name.StartsWith("L"))
					{
						eyeSide = "l_";
					}
					foreach(Transform t in eyes)
					{
						if (t.name.IndexOf("brow") == -1)
						{
							if (eyeSide.Length == 0 || t.name.StartsWith(eyeSide))
							{
								state.AddMixingTransform(t);	
							}
						}
					}
					mWeightMultiplier = 20.0f;
					break;
				}
				case ClipType.EYE_MOVEMENT:
				{
					AddMixTransform("eyes_gr","eyes_grpJnt");	
					
					mWeightMultiplier = 0.01f;
					break;
				}
			}
		}
	}

	//---------------------------- VisemeActivationCommand

	class VisemeActivationCommand
	{	
		public string mVisemeName;
		float mTargetValue;
		float mStartTime;
		float mEndTime;
		bool mStarted;
		float mStartValue;
		
		/// <summary>
		/// Times are absolute game seconds fixed when the command is created: start = Time.time +
		/// delay and end = start + window, so the delay counts from the moment the command is
		/// queued.
		/// </summary>
		public VisemeActivationCommand(string visemeName,float value,float delay,float window)
		{
			mStarted = false;
			mVisemeName = visemeName;
			mTargetValue = value;
			mStartTime = Time.time + delay;
			mEndTime = mStartTime + window;	
		}
		
		/// <summary>
		/// FaceBlender.Update calls Update before this check, so the frame that crosses mEndTime
		/// still applies the target value before the command is dropped.
		/// </summary>
		public bool IsFinished()
		{
			return Time.time > mEndTime;	
		}
		
		/// <summary>
		/// Does nothing until currentTiming passes mStartTime. The first active call captures the
		/// clip's current activation, so the ramp starts from the live value rather than from 0.
		/// Example: window 0.1, start value 0, target 1; 0.05 s in gives a linear fraction of 0.5
		/// before the cubic ease. A zero window divides a positive number by zero, giving infinity,
		/// which Clamp01 turns into 1, so the target applies at once. Keys are lowercase, so the
		/// name is lowered for the lookup.
		/// </summary>
		public void Update(Dictionary<string,FaceBlendClip> faceBlendClips,float currentTiming)
		{
			if (currentTiming > mStartTime)
			{
				FaceBlendClip fbc = faceBlendClips[mVisemeName.ToLower()];
				if (!mStarted)
				{
					mStartValue = fbc.mActivation;
					mStarted = true;
				}
				float t = (currentTiming - mStartTime) / (mEndTime - mStartTime);
				t = Interpolator.EaseInOut(Mathf.Clamp01(t),EasingType.Cubic);
				fbc.SetActivation(mStartValue + (mTargetValue - mStartValue) * t);
			}
		}
	}
	//------------------------------------ VisemeActivationCommandList
	class VisemeActivationCommandList:List<VisemeActivationCommand>
	{
		public VisemeActivationCommandList()
		{
				
		}
		
		/// <summary>
		/// Renames only commands whose name matches exactly, including case.
		/// </summary>
		public void RemapViseme(string before,string after)
		{
			foreach(VisemeActivationCommand vac in this)
			{
				if (vac.mVisemeName == before)
				{
					vac.mVisemeName = after;	
				}
			}
		}
	}
	//------------------------------------ FaceBlendClipCollection
	class FaceBlendClipCollection:Dictionary<string,FaceBlendClip>
	{
		public FaceBlendClipCollection()
		{
				
		}
		
		//--------------------- Assign desired activations to weights!
		public void AssignWeights()
		{
			// Clips with activation above 0 share weight evenly: each gets its activation divided
			// by the number of active clips, then scaled by its multiplier. Two visemes at
			// activation 1 with multiplier 0.015 each get 1/2 × 0.015 = 0.0075.
			List<FaceBlendClip> activeSet = new List<FaceBlendClip>();

			foreach(KeyValuePair<string,FaceBlendClip> kv in this)
			{
				FaceBlendClip fbc = kv.Value;
				if (fbc.mActivation > 0)
				{
					activeSet.Add(fbc);
				}
				else 
				if (fbc.mActivation != fbc.state.weight)
				{
					// A zero-activation clip that still has weight is only marked the first time;
					// on a later pass, or at once if it was already marked, its weight is set to
					// 0.
					if (fbc.unactivated)
					{
						fbc.state.weight = 0.0f;
					}
					else
					{
						fbc.unactivated = true;
					}
				}
			}
			for(int i=0;i<activeSet.Count;i++)
			{
				activeSet[i].AssignWeight(activeSet[i].mActivation/activeSet.Count);
			}
		}
	}

	public delegate void TimingDelegate(GameObject character,float duration);
	public delegate void UpdateClipEvent();

	/// <summary>
	/// Transform paths from the character root; skullBase is used for bone lookups, for the face
	/// position and for head scaling.
	/// </summary>
	public const string bodyBase = "master/reference/body_locator/sacroiliac/vl5";
	public const string skullBase = "master/reference/body_locator/sacroiliac/vl5/vl1/vt12/vc7/skullbase";
	public const string HEAD_COLLIDER_NAME = "HeadCollider";


	/// <summary>
	/// Keys are lowercase clip names; mFaceBlendNames holds the same keys in registration order,
	/// for iteration and for the debug sliders.
	/// </summary>
	FaceBlendClipCollection mFaceBlendClips;  //Collection of all possible face blendings...
	List<string> mFaceBlendNames;  //Collection of all possible face blendings...
	/// <summary>
	/// Pending commands run in list order each frame, so when two commands target the same clip,
	/// the later one's SetActivation overrides the earlier one.
	/// </summary>
	VisemeActivationCommandList mActivationCommands; //current set of commands......
	
	public bool displayDebugSliders = false;
	public TimingDelegate StartingSpeech;
	

	/// <summary>
	/// An even value means the next ChooseRandomExpression call shows an expression; an odd value
	/// means it only fades out.
	/// </summary>
	int facialIndex = 0;

	
	/// <summary>
	/// Duration in seconds of the viseme attack and release ramps.
	/// </summary>
	public float visemeActivationWindow = 0.1f;

	public UpdateClipEvent OnUpdateClip;
	public UpdateClipEvent OnLateUpdateClip;

	string debugString = string.Empty;
	public float BobbleHeadScaling = 1.0f;
	/// <summary>
	/// The last scaling the head collider was sized for; LateUpdate compares against it.
	/// </summary>
	float lastHeadScaling = 1.0f;

	Transform skullBaseTransform=null;
	
	public static string debugMessage;
	
	//---------------------- Static Helpers

	public static bool HasFacialAnimation(GameObject character)
	{
		return Get(character) != null;
	}
	
	public static FaceBlender Get(GameObject character)
	{
		if (character == null) return null;
		// Looks the component up by its type name string.
		return character.GetComponent("FaceBlender") as FaceBlender;
	}
	
	public Vector3 GetFacePosition()
	{
		
		// World position of the skull base bone; PointController projects it to find the face on
		// screen.
		Transform t = transform.Find(skullBase);
		return t.position;
		
	}
	
	//---------------------- API
    public void AppendVisemeCommand(string viseme,float activationValue,float delay,float activationWindow)
	{
		// Keys are lowercase and the name is checked exactly as given, so only names already in
		// lowercase get queued; any other name is logged and dropped.
		if (mFaceBlendClips.ContainsKey(viseme))
		{
			mActivationCommands.Add(new VisemeActivationCommand(viseme,activationValue,delay,activationWindow));
		}
		else
		{
			Debug.LogWarning("Unknown viseme:\"" + viseme + "\"... ignoring command....");	
		}
	}
	
	/// <summary>
	/// Turns one speech tag into an attack to 1 at its offset and a release to 0 at its end, both
	/// in seconds. The attack ramp halves until it fits inside the tag: offset 200 ms and duration
	/// 30 ms give start 0.2 and end 0.23, so the window goes 0.1, then 0.05, then 0.025. The
	/// durationMs &gt; 0 check lets the halving end. The release is queued after the attack, so it
	/// overrides the attack once its time comes.
	/// </summary>
	public void AppendSpeechVisemeActivation(string viseme,float delayMs,float durationMs)
	{
		// Tags naming a viseme the rig has no clip for are skipped.
		if (durationMs > 0 && mFaceBlendClips.ContainsKey(viseme.ToLower()))
		{
			float start = delayMs / 1000;
			float end = start + (durationMs / 1000);
			float rampWindow = visemeActivationWindow;
			while (start+rampWindow > end)
			{
				rampWindow /= 2;
			}
			
			mActivationCommands.Add(new VisemeActivationCommand(viseme,1.0f,start,rampWindow));
			mActivationCommands.Add(new VisemeActivationCommand(viseme,0.0f,end,visemeActivationWindow));
		}
	}
	
	
	
	/// <summary>
	/// Queues every tag, then fires StartingSpeech with the speech length in seconds, taken from
	/// the last tag's offset plus its duration. A null or empty array queues nothing and fires
	/// nothing.
	/// </summary>
	public void PerformVisemeActivation(TgaTag[] tags)
	{
		if (tags != null)
		{
			foreach(TgaTag tag in tags)
			{
				AppendSpeechVisemeActivation(tag.name,tag.offsetMs,tag.durationMs);
			}
		}
		
		if (tags != null && tags.Length > 0)
		{
			if (StartingSpeech != null)
			{
				StartingSpeech(this.gameObject,TgaTag.GetTimeLengthMS(tags) / 1000.0f);
			}
		}
	}
	
		
	/// <summary>
	/// Not random: it steps through the expressions in registration order, alternating between
	/// showing one and a neutral call. Every call fades any active expression to 0 over 1 s. On an
	/// even facialIndex it fades in expression (facialIndex/2) mod count and sets facialIndex to
	/// 2i+1; the next call, which is odd, just increments it to 2(i+1). With six expressions this
	/// shows 0, neutral, 1, neutral and so on, wrapping after 5.
	/// </summary>
	public void ChooseRandomExpression()
	{
		List<string> availableFace = new List<string>();
		foreach(string s in mFaceBlendNames)
		{
			if (mFaceBlendClips[s].mClipType == FaceBlendClip.ClipType.FACIAL_EXPRESSION)
			{
				availableFace.Add(s);
				if (mFaceBlendClips[s].mActivation != 0)
				{
					mActivationCommands.Add(new VisemeActivationCommand(s,0,0,1.0f));
				}
			}
		}
		if ((facialIndex & 1) == 0)
		{
			int i = (facialIndex / 2) % availableFace.Count;
			mActivationCommands.Add(new VisemeActivationCommand(availableFace[i],1.0f,0.0f,1.0f));
			debugMessage = "Expression: " + availableFace[i];
			facialIndex = i * 2 + 1;
		}
		else
		{
			debugMessage = string.Empty;
			facialIndex++;
		}
	}
	
	/// <summary>
	/// Drops pending viseme commands and keeps all others. It then queues a release over
	/// visemeActivationWindow for each viseme still above 0, so those clips ease back instead of
	/// snapping to 0.
	/// </summary>
	public void StopAllVisemeActivations()
	{
		VisemeActivationCommandList newlist = new VisemeActivationCommandList();
		if (mActivationCommands != null)
		{
			foreach(VisemeActivationCommand vac in mActivationCommands)
			{
				//Only visemes are stopped, all other clips wind themselves down on their own time!
				if (mFaceBlendClips[vac.mVisemeName.ToLower()].mClipType != FaceBlendClip.ClipType.VISEME)
				{
					newlist.Add(vac);
				}
			}
			mActivationCommands.Clear();
		}
		mActivationCommands = newlist;
		foreach(string s in mFaceBlendNames)
		{
			if (mFaceBlendClips[s].mClipType == FaceBlendClip.ClipType.VISEME && mFaceBlendClips[s].mActivation > 0)
			{
				AppendVisemeCommand(s,0,0,visemeActivationWindow);
			}
		}
	}
	
	/// <summary>
	/// Clears the queued commands for every expression, fades each active expression other than
	/// name to 0 over 1 s, then fades name in over 1 s. The name is matched case-sensitively
	/// against lowercase keys; a null or empty name only fades everything out.
	/// </summary>
	public void SelectExpression(string name)
	{
		InitIfNecessary();
		foreach(string s in mFaceBlendNames)
		{
			if (mFaceBlendClips[s].mClipType == FaceBlendClip.ClipType.FACIAL_EXPRESSION)
			{
				int i = 0;
				// Removing a command leaves i in place, because the next command shifts into the
				// same slot.
				while (i < mActivationCommands.Count)
				{
					VisemeActivationCommand vac = mActivationCommands[i];
					if (vac.mVisemeName == s)
					{
						mActivationCommands.Remove(vac);
					}
					else
					{
						i++;	
					}
				}
				if (mFaceBlendClips[s].mActivation != 0 && s != name)
				{
					mActivationCommands.Add(new VisemeActivationCommand(s,0,0,1.0f));
				}
			}
		}
		if (name != null && name.Length > 0 && mFaceBlendClips.ContainsKey(name))
		{
			UnityGate.DebugLog("Activating Facial Expression:" + name);
			mActivationCommands.Add(new VisemeActivationCommand(name,1.0f,0.0f,1.0f));
		}
	}
	
	public bool ContainsBlendClip(string name)
	{
		return mFaceBlendClips.ContainsKey(name);
	}
	
	/// <summary>
	/// Returns null for an unknown name instead of throwing.
	/// </summary>
	public FaceBlendClip GetRawBlendClip(string name)
	{
		if (mFaceBlendClips.ContainsKey(name))
		{
			return mFaceBlendClips[name];	
		}
		return null;
	}

	/// <summary>
	/// Start builds the clip set; InitIfNecessary repeats this for calls that arrive before Start.
	/// </summary>
	void Start () 
	{
		InitFaceClips();
	}

	

	void Update () 
	{
		InitIfNecessary();
		//Update Activations....!
		int i = 0;
		// Each command is advanced and then removed once finished; i only moves on when nothing
		// was removed, since a removal shifts later items down.
		while (i < mActivationCommands.Count)
		{
		
			VisemeActivationCommand vac = mActivationCommands[i];
			vac.Update(mFaceBlendClips,Time.time);
			if (vac.IsFinished())
			{
				mActivationCommands.Remove(vac);
			}
			else
			{
				i++;	
			}
		}
		// Runs after the commands, so the hook sees this frame's activations and can change them
		// before they become weights.
		if (OnUpdateClip != null)
		{
			OnUpdateClip();
		}
		

		//Finally! Assign activations to weights!
		mFaceBlendClips.AssignWeights();
	}
	
	/// <summary>
	/// The scale is written every frame while it isn't 1, and the skull transform is looked up once
	/// and cached. The collider is resized only when the scaling differs from the last value used.
	/// </summary>
	void LateUpdate()
	{
		if (BobbleHeadScaling != 1.0f)
		{
			if (skullBaseTransform == null)
			{
				skullBaseTransform = transform.Find(skullBase);
			}
			skullBaseTransform.localScale = new Vector3(BobbleHeadScaling,BobbleHeadScaling,BobbleHeadScaling);
		}
		if (BobbleHeadScaling != lastHeadScaling)
		{
			UpdateHeadCollider();
			lastHeadScaling = BobbleHeadScaling;
		}
		
		if (OnLateUpdateClip != null)
		{
			OnLateUpdateClip();
		}	
	}
	
	/// <summary>
	/// First index of the page of four sliders being shown.
	/// </summary>
	int displayOffset = 0;
	//----------- This is just debug junk!
	private int DisplayFacialSlider(string blendname,int sliderX)
	{
		// Draws a label, an editable activation slider in percent and a display-only slider of the
		// unscaled weight. Moving the first slider calls SetActivation directly, bypassing the
		// command queue. Returns the x for the next slider, 70 px further on.
		int sliderY = 10;
		int w = 30;
		int h = 200;
		GUI.Label(new Rect(sliderX,sliderY,w*2,45),blendname); 
		sliderY += 40;
		float v = GUI.VerticalSlider(new Rect(sliderX,sliderY,w,h),mFaceBlendClips[blendname].mActivation * 100.0f,0.0f,100.0f);
		float activation = v / 100.0f;
		if (activation != mFaceBlendClips[blendname].mActivation)
		{
			mFaceBlendClips[blendname].SetActivation(activation);
		}
		GUI.VerticalSlider(new Rect(sliderX+w,sliderY,w,h),mFaceBlendClips[blendname].GetWeight(),0.001f,1.0f);
		GUI.Label(new Rect(sliderX,sliderY+h+10,w,30),string.Empty + activation);
		return sliderX + w*2 + 10;
	}
	private void OnGUI()
	{
		GUIStyle style = new GUIStyle();
	    Font font = Resources.Load("Fonts/consola") as Font;
	    style.font = font;
	   	style.normal.textColor = Color.white;
	    GUI.Label(new Rect(150,10,300,300),debugString,style);
		if (debugMessage != null && debugMessage.Length>0)
		{
			GUI.Label(new Rect(500,10,600,30),debugMessage); 
		}
		if (displayDebugSliders)
		{
			int bw = 200;
			int curW = bw;
			int nSlidersPerPage = 4;
			// Shows up to four sliders starting at displayOffset; the arrow buttons page by four.
			for(int i=displayOffset;i<displayOffset + nSlidersPerPage && i < mFaceBlendNames.Count;i++)
			{
				curW = DisplayFacialSlider(mFaceBlendNames[i],curW);
				
			}
			if (displayOffset >= nSlidersPerPage)
			{
				if (GUI.Button(new Rect(bw-30,10,20,20),"<"))
				{
					displayOffset -= nSlidersPerPage;	
				}
			}
			if (displayOffset+nSlidersPerPage <= mFaceBlendNames.Count)
			{
				if (GUI.Button(new Rect(curW+10,10,20,20),">"))
				{
					displayOffset += nSlidersPerPage;	
				}
			}

		}
	}

	public static void ObjCallBack()
	{
		debugMessage = "Objc has been called!!!!";	
	}
	
	
	/// <summary>
	/// The prefix tried when the plain clip name isn't found; brow and blink types have none, so
	/// their fallback name is unchanged.
	/// </summary>
	string GetPrefixName(FaceBlendClip.ClipType clipType)
	{
		switch(clipType)
		{
		case FaceBlendClip.ClipType.FACIAL_EXPRESSION:
			return "expression-";
	
		case FaceBlendClip.ClipType.EYE_MOVEMENT:
			return "face-";
	    case FaceBlendClip.ClipType.VISEME:
			return "viseme-";
		default:
			return string.Empty;

		}
	}
	/// <summary>
	/// Looks the clip up by its plain name, then by its prefixed name; if neither exists it logs a
	/// warning and registers nothing. The weight override is applied after AssignMixingTransforms
	/// because that call sets the per-type multiplier. Keys are lowercased, and a duplicate name
	/// would make Dictionary.Add throw.
	/// </summary>
	void AddFaceClips(string name,FaceBlendClip.ClipType clipType,float weightOverride = 0.0f)
	{
		FaceBlendClip fbc = new FaceBlendClip();
		fbc.name = name;
		fbc.state = animation[name];
		
		if (fbc.state == null)
		{
			string altName = GetPrefixName(clipType) + name;
			fbc.state = animation[ altName];
		}
		if (fbc.state == null)
		{
			Debug.LogWarning("Missing clip: " + name);
			return;
		}
		
		// SetActivation below re-enables the state, frozen at time 0 with weight 0.01.
		fbc.state.enabled = false;
		fbc.mClipType = clipType;
		fbc.mParent = this.gameObject;

		fbc.SetActivation(0.0f);
		fbc.AssignMixingTransforms();
		if (weightOverride != 0)
		{
			fbc.mWeightMultiplier = weightOverride;	
		}
		
		mFaceBlendClips.Add(name.ToLower(),fbc);
		mFaceBlendNames.Add(name.ToLower());
	}

	//Setup Facial animations... imagine this is done like some sort of FaceGenerator sort of thing!....
	void InitFaceClips()
	{
		// Recreating the collections discards every pending command and all current activations.
		mFaceBlendClips = new FaceBlendClipCollection();
		mFaceBlendNames = new List<string>();
		mActivationCommands = new VisemeActivationCommandList();
	
		AddFaceClips("Aa",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("Ae_Ax_Ah",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("Ao",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("Aw",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("Ay",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("D_T_N",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("Er",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("Ey_Eh_Uh",FaceBlendClip.ClipType.VISEME);
		// F_V and P_M_B use multiplier 0.1 instead of the viseme default of 0.015.
		AddFaceClips("F_V",FaceBlendClip.ClipType.VISEME,0.1f);
		AddFaceClips("H",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("K_G_Ng",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("L",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("Ow",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("Oy",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("P_M_B",FaceBlendClip.ClipType.VISEME,0.1f);
		AddFaceClips("R",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("Sh_Ch_Jh_Zh",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("S_Z",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("Th_Dh",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("W_Uw",FaceBlendClip.ClipType.VISEME);
		AddFaceClips("Y_Iy_Ih_Ix",FaceBlendClip.ClipType.VISEME);
		
		
		//Eyebrows
		AddFaceClips("LBrowDown",FaceBlendClip.ClipType.BROW_MOVEMENT);
		AddFaceClips("LBrowUp",FaceBlendClip.ClipType.BROW_MOVEMENT);
		AddFaceClips("LEyeClose",FaceBlendClip.ClipType.BLINK);
		AddFaceClips("RBrowDown",FaceBlendClip.ClipType.BROW_MOVEMENT);
		AddFaceClips("RBrowUp",FaceBlendClip.ClipType.BROW_MOVEMENT);
		AddFaceClips("REyeClose",FaceBlendClip.ClipType.BLINK);
		AddFaceClips("EyesLookUp",FaceBlendClip.ClipType.EYE_MOVEMENT);
		AddFaceClips("EyesLookDown",FaceBlendClip.ClipType.EYE_MOVEMENT);
		AddFaceClips("EyesLookLeft",FaceBlendClip.ClipType.EYE_MOVEMENT);
		AddFaceClips("EyesLookRight",FaceBlendClip.ClipType.EYE_MOVEMENT);
		
		
		AddFaceClips("Anger",FaceBlendClip.ClipType.FACIAL_EXPRESSION);
		AddFaceClips("Disgust",FaceBlendClip.ClipType.FACIAL_EXPRESSION);
		AddFaceClips("Fear",FaceBlendClip.ClipType.FACIAL_EXPRESSION);
		AddFaceClips("Joy",FaceBlendClip.ClipType.FACIAL_EXPRESSION);
		AddFaceClips("Sadness",FaceBlendClip.ClipType.FACIAL_EXPRESSION);
		AddFaceClips("Surprise",FaceBlendClip.ClipType.FACIAL_EXPRESSION);
		AddFaceClips("Blink",FaceBlendClip.ClipType.BLINK);
		
		AddFaceClips("Silence",FaceBlendClip.ClipType.VISEME);
	
	}

	
	/// <summary>
	/// True for a registered name in any case, and for any name carrying one of the prefixes,
	/// whether registered or not.
	/// </summary>
	public bool IsFacialAnimationClip(string  animationClipName)
	{
		InitIfNecessary();
		string s = animationClipName.ToLower();
        return mFaceBlendClips.ContainsKey(s) || s.StartsWith("expression-") || s.StartsWith("viseme-") || s.StartsWith("face-");
	}

	/// <summary>
	/// Sizes the head sphere by the scaling: the radius is 0.15 × scaling, and the centre sits at
	/// 1.6 plus half the radius. A scaling of 2 gives radius 0.3 at height 1.75. Nothing happens
	/// unless there is a direct child named HeadCollider.
	/// </summary>
	void UpdateHeadCollider()
	{
		GameObject headColliderObject = this.gameObject.FindImmediateChildWithName(HEAD_COLLIDER_NAME);
		if (headColliderObject != null)
		{
			SphereCollider sphereHeadCollider = headColliderObject.GetComponent<SphereCollider>();
			
			float CollisionUnitHeadRadius 			= 0.15f;
		
			sphereHeadCollider.transform.localPosition 	= new Vector3(0,(1.6f + (BobbleHeadScaling * CollisionUnitHeadRadius * 0.5f)), 0);
			sphereHeadCollider.radius 					= (BobbleHeadScaling * CollisionUnitHeadRadius);
		}
		
	}

	/// <summary>
	/// An empty collection counts as uninitialized, so on a rig with none of the clips, every call
	/// re-runs the setup and its warnings.
	/// </summary>
	public void InitIfNecessary()
	{
		if (mActivationCommands == null || mFaceBlendClips == null || mFaceBlendClips.Count == 0)
		{
			InitFaceClips();
		}
	}
}
