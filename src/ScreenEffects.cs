/*
 * Cycles through image-effect components on the same GameObject, one at a time. Any MonoBehaviour
 * with an instance method named OnRenderImage counts as an effect, and the scan disables each one
 * it finds before listing it. Update keeps the static Instance pointing at this component and
 * rescans every frame while the list is empty.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

[AddComponentMenu("Ixterex/Camera/ScreenEffects")]
public class ScreenEffects : MonoBehaviour {
	
	public ArrayList mEffects = null;
	public int currentEffect;
	public static ScreenEffects Instance;
	
	private bool IsAScreenEffect(MonoBehaviour bhv)
	{
		Type T = bhv.GetType();
		MemberInfo[] memberinfo = T.FindMembers(
			MemberTypes.Method,
			BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
			new MemberFilter(FilterName),
			"OnRenderImage"
		);
		if(memberinfo.Length > 0)
		{
			return true;
		}
		return false;
	}
	
	private void ScanForEffects()
	{
		mEffects = new ArrayList();
		foreach (MonoBehaviour c in GetComponents<MonoBehaviour>()) {
			if (IsAScreenEffect(c))
			{
				c.enabled = false;
				mEffects.Add(c);
			}
		}
		
		currentEffect = 0;
	}
	
	public static bool FilterName(MemberInfo objMemberInfo,object objSearch)
	{
		if(objMemberInfo.Name.ToString()==objSearch.ToString()) return true;
		else return false;
	}
	
	private void UpdateEffectsIfNeeded()
	{
		if(mEffects == null || mEffects.Count==0) ScanForEffects();
	}
	
	private MonoBehaviour Effect(int index)
	{
		if(index>=0 && index<mEffects.Count) return (mEffects[index] as MonoBehaviour) ;
		return null;
	}
	
	/// <summary>
	/// With two effects and currentEffect 0, the first call enables effect 0; the next turns effect
	/// 0 off and enables effect 1; the third turns effect 1 off and resets to 0, leaving all
	/// effects off for one step before the cycle repeats.
	/// </summary>
	public void EnableNextEffect()
	{
		UpdateEffectsIfNeeded();
		
		if(mEffects.Count>0) 
		{
			if(currentEffect>0) Effect(currentEffect-1).enabled=false;
			if(currentEffect<mEffects.Count) 
			{
				Effect(currentEffect).enabled=true;
				currentEffect++;
			} 
			else currentEffect = 0;
		}
	}
	
	void Start()
	{	
		ScreenEffects.Instance = this;
	}

	void OnEnable()
	{
		ScreenEffects.Instance = this;
	}
	
	void Update()
	{	
		ScreenEffects.Instance = this;
		UpdateEffectsIfNeeded();
	}
}
