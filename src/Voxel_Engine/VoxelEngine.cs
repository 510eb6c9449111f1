/*
 * Fills a 3D integer voxel grid in one of three ways: a random-walk terrain, a solid ball, or
 * values read from a text file. Each of SampleLandscape, SampleSphere and Load allocates a new
 * buffer sized from Width, Height and Depth, and Load first replaces those three from the file.
 */
using UnityEngine;

public class VoxData : MonoBehaviour {
	[HideInInspector]
	public int[,,] buffer;
	public int Width = 20;
	public int Height = 20;
	public int Depth = 20;
	// Use this for initialization
	void Start () {
	}
	
	
	/// <summary>
	/// Fills column (X,Z) from y=0 to Y-1: the top two cells get 1, the next two get 2, the rest
	/// get 3; with Y=6, y=5,4 are 1, y=3,2 are 2, y=1,0 are 3.
	/// </summary>
	private void FillStrata(int X, int Y, int Z) {
		for (int yy=0;yy<Y;yy++) {
			int type = 1;
			
			if ((Y-yy)>=3) {
				type = 2;
			}
			if ((Y-yy)>=5) {
				type = 3;
			}
			buffer[X,yy,Z] = type;
		}
	}
	
	public void SampleLandscape() {
		// Sample landscape...
		buffer = new int[Width,Height,Depth];
		
		int xx;
		int zz;
		
		int BaseHeight = Height/2;
		
		FillStrata(0,BaseHeight,0);
		
		// Each cell passes its height, randomly stepped by -1, 0 or +1, to its +x neighbour and
		// then to its +z neighbour, so the +z step builds on the +x result.
		int[,] Heights = new int[Width, Depth];
		Heights[0,0] = BaseHeight;
		for (xx=0;xx<Width;xx++) {
			for(zz=0;zz<Depth;zz++) {
				int HT = Heights[xx,zz];
				
				if (xx>=0 && xx<(Width-1)) {
					int x = xx+1;
					float r = Random.value;
					
					// At 0 or Height, a coin flip moves the height back inward, keeping every
					// column within 0..Height.
					if (HT>0 && HT<Height) {
						if (r>0.66f) {
							HT+=1;
						}
						if (r<0.33f) {
							HT-=1;
						}
					} else {
						if (r>0.5f) {
							if (HT==0) {
								HT+=1;
							} else {
								HT-=1;
							}
						}
					}
					
					FillStrata(x, HT, zz);
					Heights[x,zz] = HT;
				}
				
				if (zz>=0 && zz<(Depth-1)) {
					int z = zz+1;
					float r = Random.value;
					
					if (HT>0 && HT<Height) {
						if (r>0.66f) {
							HT+=1;
						}
						if (r<0.33f) {
							HT-=1;
						}
					} else {
						if (r>0.5f) {
							if (HT==0) {
								HT+=1;
							} else {
								HT-=1;
							}
						}
					}
					
					FillStrata(xx, HT, z);
					Heights[xx,z] = HT;
				}
			}
		}
	}
	
	public void SampleSphere() {
		buffer = new int[Width,Height,Depth];
		
		int xx;
		int yy;
		int zz;
		for (zz=0; zz<Depth; zz++) {
			for (yy=0; yy<Height; yy++) {
				for (xx=0; xx<Width; xx++) {
					
					// This is our OK area...
					float result = Mathf.Sqrt((((xx-(Width/2))*(xx-(Width/2))) +
					                  ((yy-(Height/2))*(yy-(Height/2))) +
					                  ((zz-(Depth/2))*(zz-(Depth/2)))));
					// Integer division sets the radius, so Width 20 gives radius 10.
					if (result <= (Width/2)) {
						// It's OK, we have the right sphere...
						buffer[xx,yy,zz] = 1;
					}
				}
			}
		}
	}
	
	public void Load(string Name) {
		System.IO.TextReader TR = System.IO.File.OpenText(Name);
		Width = int.Parse( TR.ReadLine() );
		Height = int.Parse( TR.ReadLine() );
		Depth = int.Parse( TR.ReadLine() );
		buffer = new int[Width,Height,Depth];
		for (int x=0;x<Width;x++) {
			for (int y=0;y<Height;y++) {
				for (int z=0;z<Depth;z++) {
					// The file stores each x slice from the top row down, so y is flipped on the
					// way in.
					buffer[x,Height-1-y,z] = (byte)int.Parse( TR.ReadLine() );
				}
			}
		}
	}
}
