/*
 * Draws a footer row of clickable links separated by plain text, laid out left to right inside the
 * component's dimensions. Start builds the items and measures each with its style. DrawUI places
 * each item directly after the previous one, as a button when it has a URL and as a label
 * otherwise.
 */
using UnityEngine;

public class TextLinks : UiComponent {
  public GUIStyle textStyle;
  public GUIStyle linkStyle;

  public string seperator = " |   ";

  public string tosText = "Terms of Service";
  public string tosUrl = "%baseUrl%/en/terms-of-use";

  public string privacyText = "Privacy Policy";
  public string privacyUrl = "%baseUrl%/en/privacy-policy";

  public string helpText = "Help";
  public string helpUrl = "%baseUrl%/en/report-a-bug";

  public string newsText = "News";
  public string newsUrl = "%baseUrl%/en/news";

  private Link[] links;

  /// <summary>
  /// A width of 0 means the text's measured width; the other numbers fix that link's width. The
  /// styles must be assigned before Start, because Link measures text in its constructor.
  /// </summary>
  public void Start() {
    links = new Link[] {
      new Link(linkStyle, tosText, 84, tosUrl),
      new Link(textStyle, seperator, 0, null),
      new Link(linkStyle, privacyText, 70, privacyUrl),
      new Link(textStyle, seperator, 0, null),
      new Link(linkStyle, helpText, 23, helpUrl),
      new Link(textStyle, seperator, 0, null),
      new Link(linkStyle, newsText, 0, newsUrl)
    };
  }

  public override void DrawUI() {
    GUI.BeginGroup(dimensions);

    Rect leftDimensions = new Rect();
    // Each item's x is the previous item's x plus its width, and y and height come from the item.
    // For example, Terms sits at 0 with width 84, and the first separator sits at 84.
    foreach(Link link in links) {
      leftDimensions = CalcDimensionToLeft(leftDimensions, link.dimensions);
      if(link.url != null) {
        // Drawing uses the component's linkStyle and textStyle; a Link's own style is used only
        // for measuring.
        if(GUI.Button(leftDimensions, link.contents, linkStyle)) {
          uiController.launcher.LaunchUrl(link.url);
        }
      } else {
        GUI.Label(leftDimensions, link.contents, textStyle);
      }
    } 

    GUI.EndGroup();
  }

  private static Rect CalcDimensionToLeft(Rect left, Rect current) {
    return new Rect(left.x + left.width, current.y, current.width, current.height);
  }

  private class Link {
    public Rect dimensions;
    public GUIContent contents;
    public GUIStyle style;
    public string url;
    public Link(GUIStyle style, string text, float w = 0f, string url = null) {
      this.style = style;
      // The URL is also stored as the content's tooltip.
      this.contents = new GUIContent(text, url);
      Vector2 baseSize = style.CalcSize(contents);
      this.dimensions = new Rect(0f, 0f, (w == 0f) ? baseSize.x : w, baseSize.y);
      this.url = url;
    }
  }
}
