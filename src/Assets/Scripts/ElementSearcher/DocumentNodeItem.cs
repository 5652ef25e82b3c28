/*
 * Result row for one DocumentNode: it shows an icon and focuses its node when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class DocumentNodeItem : DocumentNodeItemBase<DocumentNode>
{
  [SerializeField] private Image iconImageRef;
  public Sprite IconSprite
  {
    set { iconImageRef.sprite = value; }
    get { return iconImageRef.sprite; }
  }

  public Color IconColor
  {
    get { return iconImageRef.color; }
    set { iconImageRef.color = value; }
  }

  public override void OnClick()
  {
    Data.Focus(true);
  }
}
