/*
 * Drives the menus, rounds, scoring and music around the game. A tap while idle, or the restart
 * button, instantiates a NormalGameControl round and subscribes to its start, pass and end events.
 * Start picks a melody and plays it note by note through NextSoundmark every 0.4 seconds, pass
 * raises the score, and end stops the music and runs delayForEnd to show the score board and store
 * the best score. A piano panel lets the player record their own melody as mMark characters, saved
 * under KEY_BGM. Android-only calls go through the current activity obtained in InitAndroid.
 */
using UnityEngine;
using System.Collections;

public class GameControl : MonoBehaviour {

	/// <summary>
	/// Each character stands for one piano key: key i on the panel appends mMark[i] and plays
	/// pianoSound[i], so "key12" records 'm'.
	/// </summary>
	private const string mMark = "abcdefghijklmnopqrstuvwxyz_[~;1234567890\",.?";

	public NormalGameControl      normalGame;
	public GameObject             bottom;
	
	public AudioClip              errorSound;
	
	public UIPanel startBoard;
	public UIPanel scoreBar;
	public UIPanel scoreBoard;
	public UIPanel bgMovie;
	public UIPanel tipsBoard;
	
	public UIPanel piano;
	public UIPanel option;
	public AudioClip[] pianoSound;
	
	/// <summary>
	/// Built-in melodies in the notation NextSoundmark reads: a mMark character is one note per
	/// tick, '-' is a silent tick, and characters inside parentheses sound together in one tick.
	/// </summary>
	private string[] mMusic = new string[] {
		"x.x.xuwv(tf)jm-oqt(uc)j5-q0u(vf)jm-qx.x.xuwv(tf)jm-oqt(uc)j5-qvu(tf)jm-x.x.xuwv(tf)jm-oqt(uc)j5-q0u(vf)jm-qx.x.xuwv(tf)jm-oqt(uc)j5-qvu(tf)jm-uvw(xh)lo-syx(we)ln-rxw(vf)jm-qwv(uc)j5-qx.x.xuwv(tf)jm-oqt(uc)j5-q0u(vf)jm-",
		"--q-t-u-(vf)-j-o-u-(vb)f-k---(ve)-(wi)-(un)-t-(ua)-e-j-(un)-(ud)-(vh)-(tm)-s-(tb)-f-k-s-(qc)-g-j-4-5---q-t-u-(vf)-j-o-u-(vb)-f-k---(ve)-(wi)-(un)-t-(ua)-e-j-(un)-(ud)-(vh)-(tm)-s-(tb)-f-k-s-(tf)-j-m-n-o-",
		"tu(fv)hj(hu)(fv)h(jx)-(cu)egece(gt)(es)(at)df(sd)(at)d(vf)-(sh)ehijl(cr)(aq)(rb)fi(qc)(br)dv-(qf)cfghcv(ud)bdfhgfc-(uc)cfgj-tu(fv)hj(hu)(fv)h(jx)-(cu)egece(gt)(es)(at)df(sd)(at)d(vf)-(sh)ehijl(cr)(aq)(rb)fi(qc)(br)dv-(wf)ca(xc)(fv)gfc(vd)ut-(ub)-q-(tf)cfghj---t",
		"olosnlpsmjnoq--lilnp-o---olosnlpsmjnoq--lilnp-q--opq-q-p-q-ponm--jml-mn-m-lm--onmnm---jnnmnm---opq-q-p-q-pqso--qp-p-pono--onmno-m---jnnmlm-nm---lq-pop-qp-l--omnotsoq---qpqr--p-q-r-q---ops-q-q-rstp--p-rqpo-j-pono-m--onmn-rqp-no--opqt-qr-sq-p--ops-q-q-rstp--p-rqpo-j-pono-m--onmn-rqp-no--opqt-sq-op---ono---opq-q-p-q-pqso---qp-p-pono---onmnm---lqpopo---",
		"(oh)-l-(oj)-l-(sh)-l-(sj)-l-(th)-m-(tk)-m-(sh)-l-j-l-(rg)-l-(ri)-l-(qh)-l-(qj)-l-(pe)-i-(pg)-i-(oh)-l-j-l-(sg)-l-(si)-l-(rg)-l-(ri)-l-(qh)-l-(qj)-l-(pg)-l-i-l-(sg)-l-(si)-l-(rg)-l-(ri)-l-(qh)-l-(qj)-l-(pg)-l-i-l-(oh)-l-(oj)-l-(sh)-l-(sj)-l-(th)-m-(tk)-m-(sh)-l-j-l-(rg)-l-(ri)-l-(qh)-l-(qj)-l-(pe)-i-(pg)-i-(oh)-l-j-l"
	};

	private string mCurMusic = string.Empty;
	private string mMyMusic = string.Empty;
	/// <summary>
	/// Starts at -1 so that the first NextSoundmark increment lands on index 0.
	/// </summary>
	private int mCurChar = -1;

	private int mScore;
	/// <summary>
	/// Highest score since launch, used only to decide whether delayForEnd shows the popup.
	/// </summary>
	private int mMaxScore;

	private GameConfig.GameState gameState;
	
	private bool mIsFirst = true;
	
	private AndroidJavaClass mJc = null;
	private AndroidJavaObject mJo = null;

	#region Monobehaviors
	private void Awake() {
		// Stops physics collisions between objects on the Bottom layer and objects on the Pillar
		// layer.
		Physics2D.IgnoreLayerCollision (LayerMask.NameToLayer(GameConfig.Bottom), LayerMask.NameToLayer(GameConfig.Pillar));
	}
	
	// Use this for initialization
	private void Start () {
		GameObject restart = scoreBoard.transform.FindChild("btnRestart").gameObject;
		UIEventListener.Get(restart).onClick = restart_clickHandler;
		
		GameObject exit = scoreBoard.transform.FindChild("btnExit").gameObject;
		UIEventListener.Get(exit).onClick = exit_clickHandler;
		
		GameObject opt = scoreBoard.transform.FindChild("btnOption").gameObject;
		UIEventListener.Get(opt).onClick = option_clickHandler;
		
		GameObject rank = option.transform.FindChild("btnRank").gameObject;
		UIEventListener.Get(rank).onClick = rank_clickHandler;
		
		GameObject edit = option.transform.FindChild("btnEdit").gameObject;
		UIEventListener.Get(edit).onClick = edit_clickHandler;
		
		GameObject comment = option.transform.FindChild("btnComment").gameObject;
		UIEventListener.Get(comment).onClick = comment_clickHandler;
		
		GameObject feedback = option.transform.FindChild("btnFeedback").gameObject;
		UIEventListener.Get(feedback).onClick = feedback_clickHandler;
		
		GameObject back = option.transform.FindChild("btnBack").gameObject;
		UIEventListener.Get(back).onClick = back_clickHandler;
		
		GameObject pianoclose = piano.transform.FindChild("btnClose").gameObject;
		UIEventListener.Get(pianoclose).onClick = close_clickHandler;
		
		GameObject pianoreset = piano.transform.FindChild("btnReset").gameObject;
		UIEventListener.Get(pianoreset).onClick = reset_clickHandler;
		
		GameObject pianoListen = piano.transform.FindChild("btnListen").gameObject;
		UIEventListener.Get(pianoListen).onClick = listen_clickHandler;
		
		GameObject pianoBgm = piano.transform.FindChild("Checkbox").gameObject;
		UIEventListener.Get(pianoBgm).onClick = bgm_clickHandler;
		
		// pianoSound must be as long as mMark.
		for (int i = 0; i < mMark.Length; i++) {
			GameObject key = piano.transform.FindChild("key" + i).gameObject;
			UIEventListener.Get(key).onClick = key_clickHandler;
		}
		
		NGUITools.SetActive(startBoard.gameObject, true);
		
		InitAndroid();
	}
	
	// Update is called once per frame
	private void Update () {
		
		// On Android, the Escape (back) or Home key asks the activity to run showPopupAd.
		if (Application.platform == RuntimePlatform.Android) {
			if (Input.GetKeyDown (KeyCode.Escape) || Input.GetKeyDown (KeyCode.Home)) {
				ShowPopupAd ();
			}
		}
		
		if (Input.GetMouseButtonDown (0)) {
			// Only this branch changes gameState, so the tap-to-start path runs once per
			// GameControl. Later rounds start from restart_clickHandler, which repeats the same
			// setup.
			if (gameState == GameConfig.GameState.Idle) {
				gameState = GameConfig.GameState.Play;

				startBoard.transform.FindChild("Bottom").GetComponent<TweenPosition>().PlayForward();
				startBoard.transform.FindChild("Top").GetComponent<TweenPosition>().PlayForward();
				
				NormalGameControl game = (NormalGameControl)Instantiate (normalGame, Vector3.zero, Quaternion.Euler (Vector3.zero));
				game.PassHandler += game_passHandler;
				game.EndHandler += game_endHandler;
				game.StartHandler += game_startHandler;
				
				GameObject obj = (GameObject)Instantiate (bottom, Vector3.zero, Quaternion.Euler (Vector3.zero));
				// The bottom prefab is parented under the new round so it belongs to that round's
				// hierarchy.
				obj.transform.parent = game.transform;
				
				NGUITools.SetActive(tipsBoard.gameObject, true);
				
				mScore = 0;
				
				// Reloads the saved melody so that game_startHandler sees the latest one.
				mMyMusic = PlayerPrefs.GetString(GameConfig.KEY_BGM, string.Empty);
			}
		}
	}
	#endregion

	//返回游戏
	private void restart_clickHandler(GameObject button) {

		// Tears down the previous round before creating the next one, and reverses the bgMovie
		// tweens that delayForEnd played forward.
		Destroy (GameObject.FindWithTag ("Game"));
		
		NGUITools.SetActive(scoreBoard.gameObject, false);
		
		bgMovie.transform.FindChild("Top").GetComponent<TweenPosition>().PlayReverse();
		bgMovie.transform.FindChild("Bottom").GetComponent<TweenPosition>().PlayReverse();

		NormalGameControl game = (NormalGameControl)Instantiate (normalGame, Vector3.zero, Quaternion.Euler (Vector3.zero));
		game.PassHandler += game_passHandler;
		game.EndHandler += game_endHandler;
		game.StartHandler += game_startHandler;
		
		GameObject obj = (GameObject)Instantiate (bottom, Vector3.zero, Quaternion.Euler (Vector3.zero));
		obj.transform.parent = game.transform;

		NGUITools.SetActive(tipsBoard.gameObject, true);
		
		mScore = 0;
		
	}

	private void exit_clickHandler(GameObject button) {
		
		ShowExitAd ();
	}

	//选项菜单
	private void option_clickHandler(GameObject button) {
		NGUITools.SetActive(option.gameObject, true);
	}

	private void rank_clickHandler(GameObject button) {
		ShowRank ();
	}

	//弹奏乐曲
	private void edit_clickHandler(GameObject button) {
		NGUITools.SetActive(piano.gameObject, true);
		
		// The panel starts from stored state: the saved melody, its note count in the label, and
		// the checkbox from KEY_BGM_SELECTED.
		mMyMusic = PlayerPrefs.GetString(GameConfig.KEY_BGM, string.Empty);
		
		UILabel txtTips = piano.transform.FindChild("txtTips").GetComponent<UILabel>();
			txtTips.text = "我的乐谱当前共有" + mMyMusic.Length + "个音符";
			
		UIToggle bgm = piano.transform.FindChild("Checkbox").GetComponent<UIToggle>();
			bgm.value = PlayerPrefs.GetInt(GameConfig.KEY_BGM_SELECTED, 0) == 1;
	}
	
	private void comment_clickHandler(GameObject button) {
		
		ShowComment ();
	}
	
	private void feedback_clickHandler(GameObject button) {
		
		ShowFeedback ();
	}

	private void back_clickHandler(GameObject button) {
		
		NGUITools.SetActive(option.gameObject, false);
	}
	
	//音阶
	private void key_clickHandler(GameObject button) {
		
		// Button names are "key" plus an index, so "key3" gives 3, which selects both the clip and
		// the mMark character.
		int keyIndex = int.Parse(button.name.Substring("key".Length));
		
		AudioSource.PlayClipAtPoint(pianoSound[keyIndex], Vector3.zero);
		
		// Appends in memory only; close_clickHandler writes the melody to PlayerPrefs.
		mMyMusic += mMark[keyIndex];
		
		UILabel txtTips = piano.transform.FindChild("txtTips").GetComponent<UILabel>();
		txtTips.text = "我的乐谱当前共有" + mMyMusic.Length + "个音符";
		
		// Any key press stops a running preview and resets the listen button's label.
		if (IsInvoking ("NextSoundmark")) {
			UILabel label = piano.transform.FindChild("btnListen").FindChild("Label").GetComponent<UILabel>();
			label.text = "试听";
			
			CancelInvoke ("NextSoundmark");
		}
	}

	private void reset_clickHandler(GameObject button) {
		
		// Clearing also persists at once, unlike key presses, which wait for close.
		mMyMusic = string.Empty;
		
		UILabel txtTips = piano.transform.FindChild("txtTips").GetComponent<UILabel>();
			txtTips.text = "我的乐谱当前共有0个音符";
		
		PlayerPrefs.SetString(GameConfig.KEY_BGM, mMyMusic);

		if (IsInvoking ("NextSoundmark")) {
			
			UILabel label = piano.transform.FindChild("btnListen").FindChild("Label").GetComponent<UILabel>();
			label.text = "试听";
			
			CancelInvoke ("NextSoundmark");
		}
	}
	
	//听一听
	private void listen_clickHandler(GameObject button) {
		// Toggles playback: a running preview is cancelled; otherwise the recorded melody plays
		// from its first character in 0.4 second ticks and the label switches.
		if (IsInvoking ("NextSoundmark")) {
			UILabel label = piano.transform.FindChild("btnListen").FindChild("Label").GetComponent<UILabel>();
			label.text = "试听";
			
			CancelInvoke ("NextSoundmark");
		} else {
			mCurMusic = mMyMusic;
			
			mCurChar = -1;
			
			InvokeRepeating ("NextSoundmark", 0.4f, 0.4f);
			
			UILabel label = piano.transform.FindChild("btnListen").FindChild("Label").GetComponent<UILabel>();
			label.text = "暂停";
		}
	}
	
	private void close_clickHandler(GameObject button) {
		
		NGUITools.SetActive(piano.gameObject, false);
		
		PlayerPrefs.SetString(GameConfig.KEY_BGM, mMyMusic);
		
		if (IsInvoking ("NextSoundmark")) {
			
			UILabel label = piano.transform.FindChild("btnListen").FindChild("Label").GetComponent<UILabel>();
			label.text = "试听";
			
			CancelInvoke ("NextSoundmark");
		}
	}

	private void bgm_clickHandler(GameObject button) {
		
		UIToggle bgm = piano.transform.FindChild("Checkbox").GetComponent<UIToggle>();
		// Stored as 1 or 0; game_startHandler uses the recorded melody only when this is 1.
		PlayerPrefs.SetInt(GameConfig.KEY_BGM_SELECTED, bgm.value == true ? 1 : 0);
	}
	
	//游戏开始
	private void game_startHandler(GameObject go) {
		NGUITools.SetActive(scoreBar.gameObject, true);
		NGUITools.SetActive(tipsBoard.gameObject, false);
		
		scoreBar.transform.FindChild("txtScore").GetComponent<UILabel>().text = "0";
		
		// The recorded melody is used only when it is non-empty and the checkbox is on. Otherwise
		// the int overload of Random.Range picks one of the five built-in melodies, index 0 to 4.
		if (mMyMusic.Length > 0 && PlayerPrefs.GetInt(GameConfig.KEY_BGM_SELECTED, 0) == 1) {
			mCurMusic = mMyMusic;
		} else {
			mCurMusic = mMusic[Random.Range(0, mMusic.Length)];
		}		

		mCurChar = -1;
		
		InvokeRepeating ("NextSoundmark", 0.4f, 0.4f);
	}
	
	//到达终点
	private void game_passHandler(GameObject go) {
		
		mScore++;
		
		scoreBar.transform.FindChild("txtScore").GetComponent<UILabel>().text = mScore.ToString();
	}
	
	//游戏结束
	private void game_endHandler(GameObject go) {
		
		// The music stops at once; the score board appears after the coroutine's two one-second
		// waits.
		CancelInvoke ("NextSoundmark");
		
		AudioSource.PlayClipAtPoint (errorSound, Vector3.zero);
		
		StartCoroutine ("delayForEnd");
	}
	
	IEnumerator delayForEnd() {
        yield return new WaitForSeconds(1f);
		
		NGUITools.SetActive(scoreBar.gameObject, false);
		NGUITools.SetActive(bgMovie.gameObject, true);
		
		bgMovie.transform.FindChild("Top").GetComponent<TweenPosition>().PlayForward();
		bgMovie.transform.FindChild("Bottom").GetComponent<TweenPosition>().PlayForward();
		
		yield return new WaitForSeconds(1f);
		
		NGUITools.SetActive(scoreBoard.gameObject, true);

		// A missing key reads as 0, so the first finished round always stores its score.
		int best = PlayerPrefs.GetInt(GameConfig.KEY_BEST);
		if (mScore > best) {
			best = mScore;
		}

		PlayerPrefs.SetInt(GameConfig.KEY_BEST, best);
		
		scoreBoard.transform.FindChild("txtScore").GetComponent<UILabel>().text = mScore.ToString();
		scoreBoard.transform.FindChild("txtBest").GetComponent<UILabel>().text = best.ToString();
		
		// The first round always shows the popup and sets the target. After that, the popup is
		// skipped only when the score beats mMaxScore. Scores 5, 7, 6 give: popup (max 5), no
		// popup (max 7), popup.
		if (mIsFirst) {
			ShowPopupAd();
			
			mMaxScore = mScore;
			mIsFirst = false;
		} else {
			if (mScore > mMaxScore) {
				mMaxScore = mScore;
			} else {
				ShowPopupAd();
			}
		}
		
		scoreBoard.transform.FindChild("txtTips").GetComponent<UILabel>().text = "提示：下轮得分没有超过" + mMaxScore + "分将会弹出广告";
	}
	#region 音乐项目
	
	/// <summary>
	/// Called by InvokeRepeating. Each call advances one position and wraps to the start, so a
	/// melody loops until it is cancelled. With "(ab)-c": tick 1 plays a and b together and stops
	/// on ')', tick 2 lands on '-' and is silent, tick 3 plays c, and tick 4 wraps to '('.
	/// </summary>
	private void NextSoundmark() {
		// An empty melody leaves mCurChar unchanged and plays nothing.
		if (mCurMusic.Length == 0) {
			return;
		}
		
		mCurChar++;
		if (mCurChar >= mCurMusic.Length) {
			mCurChar = 0;
		}
		
		int index;
		switch(mCurMusic[mCurChar]) {
			case '(':
				mCurChar++;
				// Plays every note up to the closing parenthesis within this single call, so the
				// group sounds as a chord.
				while(!mCurMusic[mCurChar].Equals(')')) {
					if (mCurChar >= mCurMusic.Length) {
						mCurChar = 0;
					}
					
					index = mMark.IndexOf(mCurMusic[mCurChar]);
			
					// A character outside mMark is logged and ends this tick.
					if (index == -1) {
						print("case ( ==>" + mCurMusic[mCurChar]);
						return;
					}
					
					AudioSource.PlayClipAtPoint(pianoSound[index], Vector3.zero);
					
					mCurChar++;
				}
				break;
			// ')' and '-' each produce one silent tick.
			case ')':
			case '-':
				break;
			default:
				index = mMark.IndexOf(mCurMusic[mCurChar]);
			
				if (index == -1) {
					print("case a ==>" + mCurMusic[mCurChar]);
					return;
				}
				
				AudioSource.PlayClipAtPoint(pianoSound[index], Vector3.zero);
				break;
		}
			
	}
	#endregion
	
	#region 广告相关
	
	private void InitAndroid() {
		
		if (Application.platform == RuntimePlatform.Android) {
			// Caches the current activity. On other platforms mJo stays null, and each Show method
			// that uses mJo checks the platform before calling it.
			mJc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			mJo = mJc.GetStatic<AndroidJavaObject>("currentActivity");
		}
	}
	
	/**
    * 退出游戏
    */
	private void ShowExitAd() {
		
		// Quits directly, with no Java call.
		Application.Quit ();
	}
	
	/**
     * 弹出插屏广告
     */
	private void ShowPopupAd() {
		
		if(Application.platform == RuntimePlatform.Android) {
			mJo.Call ("showPopupAd");
		}
	}
	
	/**
     * 显示横幅广告
     */
	private void ShowBanner() {
		
		if(Application.platform == RuntimePlatform.Android) {
			mJo.Call ("showBanner");
		}
	}
	
	/**
     * 跳转到游戏中心评论
     */
	private void ShowComment() {
		
		if(Application.platform == RuntimePlatform.Android) {
			mJo.Call ("showComment");
		}
	}
	
	/**
     * 跳转到游戏中心意见反馈
     */
	private void ShowFeedback() {
		
		if(Application.platform == RuntimePlatform.Android) {
			mJo.Call ("showFeedback");
		}
	}
	
	/**
     * 提交排行榜分数，未设置名字时弹出输入框
     */
	private void ShowRank() {
		
		if(Application.platform == RuntimePlatform.Android) {
			
			// With a stored name, submits that name and the stored best score through addScore.
			// Without one, asks the activity to show its name dialog.
			if (PlayerPrefs.HasKey(GameConfig.KEY_NAME)) {
				
				string userName = PlayerPrefs.GetString(GameConfig.KEY_NAME);
				int score = PlayerPrefs.GetInt(GameConfig.KEY_BEST);
				
				mJo.Call ("addScore", userName, string.Empty, score, 0);
			} else {
				
				mJo.Call ("showNameDialog");
			}
		}
	}
	
	private void SetName(string n) {
		PlayerPrefs.SetString (GameConfig.KEY_NAME, n);
	}
	#endregion
}
