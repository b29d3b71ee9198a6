using System.Collections.Generic;

// A canned chat category, its sentences by text id, and each sentence's specifics by text id.
// OpenInventory: choosing the text opens the inventory to pick an item.
public class CategoryNode
{
	public int TextId;
	public string Text = string.Empty;
	public Dictionary<int, SentenceNode> Sentences = new Dictionary<int, SentenceNode>();
}

public class SentenceNode
{
	public int TextId;
	public string Text = string.Empty;
	public bool OpenInventory;
	public Dictionary<int, SpecificNode> Specifics = new Dictionary<int, SpecificNode>();
}

public class SpecificNode
{
	public int TextId;
	public string Text = string.Empty;
	public bool OpenInventory;
}
