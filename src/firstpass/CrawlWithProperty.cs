/*
 * Configures a CrawlingAnimation on this object from loaded parameters and, for a bracketed Phase,
 * also adds a boolean binding response on a "Phase" component property, kept in Internals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CrawlWithProperty : DynamicBehaviour
{
	public string PropertyName;
	public int	Mode;
	public int Inverted;
	public float Multiplier = 0.1f; // How much is 1 unit of change per 'metre'
	public string Phase = string.Empty;
	
	// Parameters
	// 0 Control Property Name (string)
	// 1 Crawling Direction (0 Forwards 1 Backwards) (int)
		
	public override Created Apply()
	{
		CrawlingAnimation Animator = gameObject.AddComponent<CrawlingAnimation>();
		Animator.PropertyName = PropertyName;

		if (Phase != string.Empty)
		{
			// A Phase like "[Name|2|3]" binds to Name with accepted values 2 and 3, while "[Name]"
			// accepts only 1; options that fail to parse as integers are silently dropped.
			if (Phase[0] == '[')
			{
				BooleanBindingResponse Response = gameObject.AddComponent<BooleanBindingResponse>();
				Response.ComponentProperty = "Phase";
				// Substring drops the first and last characters, so the brackets must enclose the
				// whole string.
				Response.IncomingProperty = Phase.Substring(1, Phase.Length - 2);
				Response.Comp = null;
				
				string[] Options = Response.IncomingProperty.Split('|');
				List<int> Acceptable = new List<int>();
				if (Options.Length > 1)
				{
					Response.IncomingProperty = Options[0];
					for (int i=1; i < Options.Length; i++)
					{
						try
						{
							Acceptable.Add(int.Parse(Options[i]));
						} catch
						{ }
					}
				} else
				{
					Acceptable.Add(1);
				}
				Response.AcceptedValues = Acceptable.ToArray();
				
				Internals.Add(Response); // Ensures we get updated if our pressure property inverts
			}
		}

		if (Inverted == 1)
		{
			Animator.Inverted = true; 
		}
		
		Animator.Multiplier = Multiplier;

		return new Created(new MonoBehaviour[]{Animator}, null);
	}
}
