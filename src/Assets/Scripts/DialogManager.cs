using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialogManager:MonoBehaviour
{
	[Header("Control")]
	public bool AllowArrowInput;

	[Header("Bindings")]
	public List<Button> _Buttons;
	public List<TextMeshProUGUI> _Labels;
	public int _Selection;
	public Sprite _NormalButtonBackground;
	public Sprite _SelectedButtonBackground;

	[Header("TextColors")]
	public Color _NormalColor = Color.black;
	public Color _SelectedColor = Color.black;

	#region Interface
	public void AddActionAll(Action action)
	{
		foreach (Button button in _Buttons)
		{
			button.onClick.AddListener(()=>{action();});
		}
	}

	public void AddAction(int index, Action action)
	{
		_Buttons[index].onClick.AddListener(() => { action(); });
	}

	public void SetLabel(int index, string label)
	{
		_Labels[index].text = label;
	}

    public void UpdateLabelAlignment(int index)
    {
        var dtac = _Labels[index].GetComponent<DialogTextAlignmentControl>();
        if (dtac != null) {
            dtac.UpdateAlignment();
        }
    }
	#endregion

	protected virtual void Start()
	{
		foreach (Button b in _Buttons)
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(b.GetComponent<RectTransform>());
			b.onClick.AddListener(() => { Destroy(gameObject); });
		}

		UpdateSelection();
	}

	protected virtual void Update()
	{
		if (_Selection < 0)
		{
			return;
		}

		bool enter = Input.GetKeyUp(KeyCode.Return);
		for(int i = 0; i < _Buttons.Count; ++i){
			if(i == _Selection)
            {
				if (enter
				#if UNITY_STANDALONE_OSX
					|| Input.GetKeyDown(KeyCode.KeypadEnter)
				#endif
				)
				{
					_Buttons[i].onClick.Invoke();
				}
			}
		}

		if (AllowArrowInput)
		{
			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				_Selection = Mathf.Max(_Selection - 1, 0);
			}
			if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				_Selection = Mathf.Min(_Selection + 1, _Buttons.Count - 1);
			}
		}

		UpdateSelection();
	}

	protected virtual void UpdateSelection()
	{
		for(int i = 0; i < _Buttons.Count; ++i){
			var image = _Buttons[i].GetComponent<Image>();
			var text = _Buttons[i].GetComponentInChildren<TextMeshProUGUI>();

			if(_Selection < 0)
            {
				image.sprite = _NormalButtonBackground;

				text.color = _NormalColor;
			}
			if (i==_Selection){
				image.sprite = _SelectedButtonBackground;

				text.color = _SelectedColor;
			}
			else{
				image.sprite = _NormalButtonBackground;

				text.color = _NormalColor;
			}
		}
	}

	private void LateUpdate()
	{
		Vector3 pos = transform.position;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		transform.position = pos;
	}
}
