// The rating of a statistic, from 0 (NONE) up to Count; the RatingFactor catalogue gives each a scale.
public enum StatisticsRating
{
	NONE = 0,
	Count = 5
}
