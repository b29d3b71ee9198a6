/*
 * Container that shows one image from an ordered list as its background, chosen by rating number;
 * out-of-range ratings fall back to DefaultRating.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIRating : UIContainer {

	public int DefaultRating ;
	public List<Texture2D> InOrderRatingImages = new List<Texture2D>(); 

	public void Start()
	{
		base.Start();
		SetRating((short)DefaultRating);
	}

	public void SetRating(short rating)
	{
		if (!IsValidRating(rating))
		{
			Debug.LogWarning("Rating " + rating + " does not exist");
			// The fallback is not checked itself, so DefaultRating must be a valid index into
			// InOrderRatingImages.
			rating = (short)DefaultRating;
		}
		Style.normal.background = InOrderRatingImages[rating];
	}

	bool IsValidRating(short rating)
	{
		return (rating >= 0) && (rating < InOrderRatingImages.Count);
	}
}
