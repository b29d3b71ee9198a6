/*
 * Carries one UI text lookup: the UI name, the ids of its name and description texts, and the
 * callback meant to get them, all fixed at construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// Requests answered from the texts the client already holds (LocalizationHandler.RequestText).
	public static class LocalRequest
	{
		public class UiLocalizationRequest
		{
			public readonly string UiName;
			public readonly int NameId;
			public readonly int DescriptionId;
			public readonly DescriptionHandler.OnTextFromUiNameDelegate Callback;

			public UiLocalizationRequest(string uiName, int nameId, int descriptionId, DescriptionHandler.OnTextFromUiNameDelegate callback)
			{
				UiName = uiName;
				NameId = nameId;
				DescriptionId = descriptionId;
				Callback = callback;
			}
		}
	}
}
