using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace BreakFast.IO
{
    public abstract class FileAssociationPlatform
    {
        protected static Action<IEnumerable<string>> onFilePathReceived;

        public FileAssociationPlatform(Action<IEnumerable<string>> pathReceived)
        {
            onFilePathReceived = pathReceived;
        }

        public abstract void Init();
    }

    public class FileAssociation : MonoBehaviour
    {
        public static Action<System.Collections.Generic.IEnumerable<string>> OnFilePathReceived;
        private static FileAssociation instance = null;
        private static FileAssociationPlatform platform = null;

        void Awake()
        {
            if (instance == null)
            {
                instance = this;
#if UNITY_STANDALONE_WIN
                platform = new FileAssociationWin(OnFilePathReceived);
#elif UNITY_STANDALONE_OSX
                platform = new FileAssociationMac(OnFilePathReceived);
#endif
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        async UniTaskVoid Start()
        {
            // 初期化フローでないと失敗するので、1フレーム待つ
            // 原因は不明。多分application領域の初期化？
            await UniTask.SwitchToMainThread();
            await UniTask.Yield(PlayerLoopTiming.Update);

            Debug.Log("[FileAssociation] Initialize FileAssociation.");
            platform?.Init();
        }
    }
}
