/*
 * Typed activity base that copies a generic Action into a fresh T by reflection. Setup walks each
 * public property of T and reads the same property from the incoming action. When the property's
 * type carries StageMapping, the value and stage go through the named static converter before
 * being stored. So a StagedActor<T> property arrives bound to an actor on the stage, while other
 * properties are copied unchanged.
 */
using UnityEngine;
using System;

public abstract class ActivityOf<T> : Activity where T : Action, new()
{
	protected T Action;

	protected override Action GetAction()
	{
		return Action;
	}

	public override void Setup(Action action, Stage stage)
	{
		Action = new T();
		
		Type type = typeof(T);
		
		System.Reflection.PropertyInfo[] properties = type.GetProperties();
		foreach (var property in properties)
		{
			var attributes = Attribute.GetCustomAttributes(property.PropertyType);
			
			System.Reflection.MethodInfo converterMethod = null;
			
			foreach (Attribute attribute in attributes)
			{
				if ((attribute is StageMapping))
				{
					StageMapping stageMapping = (attribute as StageMapping);
					converterMethod = stageMapping.ConverterClass.GetMethod(stageMapping.ConverterStaticMethodName);
					break;
				}
			}
			
			var value = property.GetValue(action, null);
			object actualValue = value;
			
			if (converterMethod != null)
			{
				object[] converterMethodParameters = new object[] {value, stage};
				actualValue = converterMethod.Invoke(null, converterMethodParameters);
			}
			
			property.SetValue(Action, actualValue, null);
		}
	}
}
