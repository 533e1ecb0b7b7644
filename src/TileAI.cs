using UnityEngine;

public class TileAI : MonoBehaviour
{
	/// <summary>
	/// Units per second squared subtracted from the vertical speed each frame; with IMPULSE 4, a
	/// tap's climb peaks after 0.4 s.
	/// </summary>
	private const float GRAVITY = 10;  //重力加速度
	/// <summary>
	/// Replaces the vertical speed outright rather than adding to it, so repeated taps never build
	/// up speed.
	/// </summary>
	private const float IMPULSE = 4; //作用于向上的加速度，暴力一点的词可以叫冲量

	public GameConfig.EventListener DieHandler;  // 死亡的处理句柄
	public GameConfig.EventListener PassHandler; // 通过的处理句柄
	public GameConfig.EventListener HitHandler;	 // 碰撞的处理句柄

	public bool IsDeath;					//死亡标志 也会作为结束标志
	
	private Animator animator;				//开始游戏时触发动画用
	public bool WhiteOrBlack;									
	/// <summary>
	/// Starts at 5.5 so the first frames rise before gravity turns it negative.
	/// </summary>
	private float mSpeed = 5.5f;				//当前竖直方向的速度
	


	void Awake ()
	{
		animator = GetComponent<Animator>();	//初始化Animator
		WhiteOrBlack = Random.value > .5f;		//初始化当前方块颜色 true:White false:black

		SpriteRenderer view = transform.FindChild("View").GetComponent<SpriteRenderer>();	//获取自己组件
		view.color = WhiteOrBlack ? Color.white : Color.black;	//根据颜色属性对自己进行色彩渲染
	}

	void Update ()
	{
		if(IsDeath){														//如果死亡
			// The tile is moved by Translate while alive; gravity is enabled only now so the dead
			// tile drops under physics.
			rigidbody2D.gravityScale = 1;	    							//开启重力
			rigidbody2D.WakeUp();	 										//唤醒 rigidbody2D
			if(DieHandler!=null){											//如果死亡回调不等于null
				DieHandler.Invoke(gameObject);								//执行死亡回调  （就是从Pillar那边注册进来的方法）
			}
			// Disabling stops Update, so DieHandler fires only once per death.
			enabled = false;												//阻止tileAi的update被执行
		}
		else if(Input.GetMouseButtonDown(0)){								//如果监听到鼠标按下的事件
			// Restricting the test to the Bottom layer lets tile and bars overlap in depth without
			// changing Z.
			Collider2D hit = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition), 1 << LayerMask.NameToLayer(GameConfig.Bottom));
			//检测鼠标点击位置，上面有没有碰撞体。并且将检测限定在Bottom层，这样方块就可以上下层级移动。不用改Z值
			if(hit){														//如果hit不为null
				if(hit.name == "White")										//如果鼠标点到白色条了
				{
					if(WhiteOrBlack)										//如果自己的颜色是true （true是white） false is black
					{
						// Above 3.3 a matching tap is ignored, capping how high the tile can be
						// pushed.
						if(transform.position.y<=3.3f)						//如果自己的位置小于自己想要的位置（因为Pillar是上下移动的，所以只有部分区域在某些条件下才执行）
						{
							mSpeed = IMPULSE;								//获得向上的加速度（就像在空中被人拽了一下一样）
						}
					}
					else													//自己的颜色是false（是black）
					{
						IsDeath = true;										//死亡
						hit.GetComponent<Animator>().enabled = true;		//触发落体动画
					}
				}
				else if(hit.name == "Black")								//如果鼠标点到黑色条了
				{
					if(!WhiteOrBlack)										//同上
					{
						if(transform.position.y<=3.3f)
						{
							mSpeed = IMPULSE;
						}
					}
					else													//同上
					{
						IsDeath = true;
						hit.GetComponent<Animator>().enabled = true;
					}
				}
			}
		}
		else																//自己没有死亡并且没有检测到鼠标按下
		{
			// This branch is skipped on a frame with a tap, so that frame neither moves nor decays
			// speed.
			mSpeed -= GRAVITY * Time.deltaTime;								//按重力减小向上的速度
			transform.Translate(0,mSpeed*Time.deltaTime,0);					//根据当前的加速度进行移动
			transform.position = new Vector3(transform.position.x,transform.position.y,0);	//把自己的Z轴固定为0
		}
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if(other.tag == "Pass")												//如果触发的物体被打上“通过”标签
		{
			// Disabling the gap's collider stops repeated triggers, so PassHandler runs once per
			// gap.
			other.enabled = false;											//阻止通过的条继续触发by方块
			PillarAI dad = other.transform.parent.GetComponent<PillarAI>();//获得父节点的PillarAi对象（就是方块上下运动的那根柱子）
			WhiteOrBlack = dad.WhiteOrBlack;								//记录此时自己需要移动的列的颜色
			SpriteRenderer view = transform.FindChild("View").GetComponent<SpriteRenderer>(); //获取自己身体的渲染组件
			view.color = WhiteOrBlack ? Color.white : Color.black;			//以自己此时需要移动的列的颜色 进行渲染
			
			if(PassHandler!=null)											//如果“通过”的回调不为null
			{																//说明方块自己通过了
				PassHandler.Invoke(gameObject);								//把自己的GameObject返回回去
			}
		}
	}

	void OnCollisionEnter2D(Collision2D other)								//如果触碰到了什么东西
	{																		
		if(other.gameObject.tag == "Pillar" || other.gameObject.tag == "Floor")		//如果触碰到的东西被标记为Pillar（捕柱） 或者 Floor（地面）
		{
			// Without this check, touching a pillar after death would call HitHandler again.
			if(!IsDeath)													//还活着但是碰到了东西
			{
				IsDeath = true;												//死亡
				if(HitHandler!=null)										//如果触碰的回调存在
				{
					HitHandler.Invoke(gameObject);							//把自己的GameObject返回回去
				}
			}
		}
	}

	public void StartGame()													//开始游戏！！
	{
		enabled = true;														//可以开始执行进入update
		animator.SetTrigger("Start");						//触发开始动画
	}

}
