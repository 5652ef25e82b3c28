/*
 * Binds a dialog's save and don't-save buttons to actions supplied by the caller, and snaps the
 * object's position to whole units every frame. Each setter drops earlier listeners, so only the
 * latest action runs on a click, and it runs after the dialog is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using UIWidgets;
using System;

public class SaveDialogButtonManager : MonoBehaviour
{
    // inspectorでだめだったためこちらで設定
    public Dialog DialogRef;
    public Button ButtonSave;
    public Button ButtonDontSave;

    public void SetSaveAction(System.Action action)
    {
        // ボタンの挙動は1か所だけにすることで、管理をしやすくするため
        ButtonSave.onClick.RemoveAllListeners();
        ButtonSave.onClick.AddListener(() =>{
            DialogRef.Hide();
            action.Invoke();
        });
    }

    public void SetDontSaveAction(System.Action action)
    {
        // ボタンの挙動は1か所だけにすることで、管理しやすくするため
        ButtonDontSave.onClick.RemoveAllListeners();
        ButtonDontSave.onClick.AddListener(() =>{
            DialogRef.Hide();
            action.Invoke();
        });
    }

    // 浮動小数点で値が入るとぼやけてしまうので、小数点を四捨五入するようにしている
    public void LateUpdate()
    {
        // Rounding in LateUpdate happens after any movement done in Update during the same frame.
        Vector3 position = transform.position;
        position.x = Mathf.Round(position.x);
        position.y = Mathf.Round(position.y);
        transform.position = position;
    }
}
