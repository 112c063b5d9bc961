/*
 * Holds the catalogue of vehicle parts and vehicle setups, deserialized from text assets under
 * Resources/VehicleParts and kept as a lazily loaded singleton. AddFromResource loads a resource
 * the first time it is named and merges it into the singleton with AddParts, recording each name
 * so no resource is merged twice. Static Find methods look parts up by name in the singleton, and
 * VehicleDefintion bundles the found parts for one vehicle. CalculateUpgradedParam and
 * LoadDefaultsForVehicle read and seed GameDatabase values keyed by part and vehicle names.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ProGamesKit;

[System.Serializable]
public class VehicleParts
{
	// singleton accessor
	private static VehicleParts _instance;
	/// <summary>
	/// Names of resources already merged into the singleton, which AddFromResource checks before
	/// loading.
	/// </summary>
	private List<string> loadedResources = new List<string>();

    public List<VehicleParts.Body> bodies;
    public List<VehicleParts.Wheel> wheels;
    public List<VehicleParts.Engine> engines;
    public List<VehicleParts.PanelKit> panelKits;
    public List<VehicleParts.Suspension> suspensions;
    public List<VehicleParts.DriverHead> driverheads;
    public List<VehicleParts.VehicleSetup> vehicles;

    /// <summary>
    /// Groups the parts chosen for one vehicle. Front and rear wheel and suspension are stored
    /// separately, but the name-based and six-argument constructors give both ends the same part.
    /// </summary>
    [System.Serializable] 
    public class VehicleDefintion
    {
    	public VehicleParts.Body body;
    	public VehicleParts.Engine engine;
    	public VehicleParts.Wheel wheelFront;
    	public VehicleParts.Wheel wheelRear;
    	public VehicleParts.Suspension suspensionFront;
    	public VehicleParts.Suspension suspensionRear;
    	public VehicleParts.DriverHead driverHead;
    	public VehicleParts.VehicleSetup setupInfo;

    	public VehicleDefintion(string bodyName, string engineName, string wheelName, string suspensionName, string driverHeadName, string vehicleName)
    	{
    		// The setup is found first because FindWheel also matches on its level, so one wheel
    		// name can resolve to a different wheel per vehicle level.
    		VehicleParts.VehicleSetup vSetup = FindVehicleSetup(vehicleName);
    		Init(FindBody(bodyName), FindEngine(engineName), FindWheel(wheelName, vSetup.level), FindWheel(wheelName, vSetup.level), FindSuspension(suspensionName), FindSuspension(suspensionName), FindDriverHead(driverHeadName), vSetup);
    	}

    	public VehicleDefintion(VehicleParts.Body body, VehicleParts.Engine engine, VehicleParts.Wheel wheels, VehicleParts.Suspension suspension, VehicleParts.DriverHead driverHead, VehicleParts.VehicleSetup vehicleSetup)
    	{
    		Init(body, engine, wheels, wheels, suspension, suspension, driverHead, vehicleSetup);
    	}
    	
    	public VehicleDefintion(VehicleParts.Body body, VehicleParts.Engine engine, VehicleParts.Wheel wheelFront, VehicleParts.Wheel wheelRear, VehicleParts.Suspension suspensionFront, VehicleParts.Suspension suspensionRear, VehicleParts.DriverHead driverHead, VehicleParts.VehicleSetup vehicleSetup)
    	{
    		Init(body, engine, wheelFront, wheelRear, suspensionFront, suspensionRear, driverHead, vehicleSetup);
    	}

    	protected void Init(VehicleParts.Body body, VehicleParts.Engine engine, VehicleParts.Wheel wheelFront, VehicleParts.Wheel wheelRear, VehicleParts.Suspension suspensionFront, VehicleParts.Suspension suspensionRear, VehicleParts.DriverHead driverHead, VehicleParts.VehicleSetup vehicleSetup)
    	{
			this.body = body;
    		this.engine = engine;
    		this.wheelFront = wheelFront;
    		this.wheelRear = wheelRear;
    		this.suspensionFront = suspensionFront;
    		this.suspensionRear = suspensionRear;
    		this.driverHead = driverHead;
    		this.setupInfo = vehicleSetup;
    	}
    }

    public static VehicleParts Instance
    {
    	// The first access loads the "VehicleParts" resource. If that load fails the property
    	// returns null, and the next access tries again.
    	get
    	{
    		if(_instance == null) {
    			AddFromResource("VehicleParts");
    		}
    		return _instance;
    	}
    }

    /// <summary>
    /// This can be used to setup the default parts in the game database. 
    /// </summary>
    public void LoadDefaultsForVehicle(string vehicleName)
    {
    	// Load defaults for selected vehicle
		GameDatabase gameDatabase = GameDatabase.Instance;
    	VehicleSetup setup = vehicles.Where(v => v.name == vehicleName).FirstOrDefault();

		// Each default is stored under the vehicle name plus a suffix through SetValueIfKeyUnique.
		// For example, vehicle "V" gives the keys "VBody", "VWheel" and so on.
		gameDatabase.SetValueIfKeyUnique(vehicleName + "Body", setup.body);
		gameDatabase.SetValueIfKeyUnique(vehicleName + "Wheel", setup.wheel);
		gameDatabase.SetValueIfKeyUnique(vehicleName + "Engine", setup.engine);
		gameDatabase.SetValueIfKeyUnique(vehicleName + "Suspension", setup.suspension);
		gameDatabase.SetValueIfKeyUnique(vehicleName + "PanelKit", setup.panelKit);
		gameDatabase.SetValueIfKeyUnique(vehicleName + "Handling", setup.handling);
    }

    /// <summary>
    /// The first successful load becomes the singleton, and later resources are merged into it. The
    /// method returns false only when loading fails, and true when the load succeeds or the
    /// resource was already merged.
    /// </summary>
    public static bool AddFromResource(string resourceName)
    {
    	if(_instance == null)
    	{
    		_instance = LoadFromResource(resourceName);
    		if(_instance != null) {
    			_instance.loadedResources.Add(resourceName);
    		}
    	}
    	else
    	{
    		// A recorded name is skipped, so repeated calls never merge the same resource twice.
    		if(_instance.loadedResources.Contains(resourceName)) {
    			return true;
    		}
    		VehicleParts parts = LoadFromResource(resourceName);
    		if(parts == null) {
    			return false;
    		}
    		_instance.AddParts(parts);
    		_instance.loadedResources.Add(resourceName);
    	}
    	if(_instance == null) {
    		return false;
    	}
    	return true;
    }

	public static VehicleParts LoadFromResource(string resourceName)
	{
		try
		{
			// Loads Resources/VehicleParts/<name> as a TextAsset. A missing asset or unreadable
			// text throws inside the try, is logged, and gives null.
			string filePath = "VehicleParts/" + resourceName;
			Debug.Log("Loading Vehicle parts from resource " + resourceName);
			TextAsset text = Resources.Load(filePath) as TextAsset;
			VehicleParts parts = Serializer.Deserialize<VehicleParts>(text.text);
			return parts;
		}
		catch(System.Exception ex)
		{
			Debug.Log(ex);
			return null;
		}
	}

	public void AddParts(VehicleParts partsToAdd)
	{
    	// Null lists are replaced first so every Union below has a source list.
    	if(vehicles == null) { vehicles = new List<VehicleSetup>(); }
    	if(bodies == null) { bodies = new List<Body>(); }
    	if(wheels == null) { wheels = new List<Wheel>(); }
    	if(engines == null) { engines = new List<Engine>(); }
    	if(panelKits == null) { panelKits = new List<PanelKit>(); }
    	if(suspensions == null) { suspensions = new List<Suspension>(); }
    	if(driverheads == null) { driverheads = new List<DriverHead>(); }

		// Union drops only entries that are equal under Equals. The part classes shown do not
		// override Equals, so same-named entries from different resources both remain, and a
		// lookup returns whichever comes first.
		if(partsToAdd.vehicles != null) { vehicles = vehicles.Union(partsToAdd.vehicles).ToList<VehicleSetup>(); }
		if(partsToAdd.bodies != null) { bodies = bodies.Union(partsToAdd.bodies).ToList<Body>(); }
		if(partsToAdd.wheels != null) { wheels = wheels.Union(partsToAdd.wheels).ToList<Wheel>(); }
		if(partsToAdd.engines != null) { engines = engines.Union(partsToAdd.engines).ToList<Engine>(); }
		if(partsToAdd.panelKits != null) { panelKits = panelKits.Union(partsToAdd.panelKits).ToList<PanelKit>(); }
		if(partsToAdd.suspensions != null) { suspensions = suspensions.Union(partsToAdd.suspensions).ToList<Suspension>(); }
		if(partsToAdd.driverheads != null) { driverheads = driverheads.Union(partsToAdd.driverheads).ToList<DriverHead>(); }
	}

    /// <summary>
    /// Each lookup goes through Instance, which may load the default resource, and matches the
    /// exact name. It returns null when nothing matches.
    /// </summary>
    public static VehicleSetup FindVehicleSetup(string vehicleName)
	{
		List<VehicleSetup> vehicles = Instance.vehicles;
		return vehicles.Where(v => v.name == vehicleName).FirstOrDefault();
	}

    public static Body FindBody(string bodyName)
	{
		List<Body> list = Instance.bodies;
		return list.Find(b => b.name == bodyName);
	}
	
    public static Engine FindEngine(string engineName)
	{
		List<Engine> list = Instance.engines;
		return list.Find(e => e.name == engineName);
	}

    public static Wheel FindWheel(string wheelName, int level)
	{
		List<Wheel> list = Instance.wheels;
		// Wheels match on name and level together, so one name can have one variant per level.
		return list.Where(w => w.name == wheelName && w.level == level).FirstOrDefault();
	}
	
    public static Suspension FindSuspension(string suspensionName)
	{
		List<Suspension> list = Instance.suspensions;
		return list.Find(s => s.name == suspensionName);
	}
	
    public static DriverHead FindDriverHead(string headName)
	{
		List<DriverHead> list = Instance.driverheads;
		return list.Find(h => h.name == headName);
	}
	
	/// <summary>
	/// Interpolates between minVal and maxVal by the stored upgrade level over part.increments. For
	/// example, increments 4, level 2, min 10 and max 20 give 10 + 0.5 × 10 = 15. A part with no
	/// increments always gets minVal.
	/// </summary>
	public static float CalculateUpgradedParam(Part part, float minVal, float maxVal)
	{
		if(part.increments > 0)
		{
			GameDatabase gdb = GameDatabase.Instance;
			string upgradeKey = part.PurchaseKey + "_UpgradeLevel";
			int level = 0;
			if(!gdb.TryGetValue(upgradeKey, out level))
			{
				// A missing level is written as 0 so the key exists for later reads.
				gdb.SetValue(upgradeKey, 0);
				level = 0;
			}
			// Mathf.Lerp clamps its factor to 0..1, so a level above increments still yields
			// maxVal.
			return Mathf.Lerp(minVal, maxVal, (float)level / part.increments);
		}
		
		return minVal;
	}
	
    // Basic car part
    [System.Serializable]
    public class Part 
    {
        public string name;
        public string sprite;
        public string icon;
        public int cost;
        public int costGems;
        public int level;
        public int increments;
        public string shape = string.Empty;
        /// <summary>
        /// Falls back to the sprite name when no separate shape name is set.
        /// </summary>
        public string Shape { get { return string.IsNullOrEmpty(shape) ? sprite : shape; } }
        /// <summary>
        /// Base parts report an empty category, while setups, wheels and engines override it.
        /// </summary>
        public virtual string UpgradeCategory { get { return string.Empty; } }
        /// <summary>
        /// Includes the level so each level of a part has its own key. For example, name "A" at
        /// level 2 gives "A_2", and CalculateUpgradedParam appends "_UpgradeLevel" to this key.
        /// </summary>
        public string PurchaseKey { get { return name + "_" + level; } }
    }

    // Panel
	[System.Serializable]
	public class Panel
	{
		public string sprite;
		public Vector2 pos = Vector2.zero;
		public float scale;
		public bool breakable;
        public string shape = string.Empty;
		public string Shape { get { return string.IsNullOrEmpty(shape) ? sprite : shape; } }
		public Vector2 jointOffset = Vector2.zero; 
		/// <summary>
		/// Panels default to strength 500, below the 600 default that VehicleAttachment starts
		/// with.
		/// </summary>
		public float strength = 500; 
	}

    // Car setups - bundles of bodies/engines/wheels
    [System.Serializable]
    public class VehicleSetup : Part
    {
        public string body;
        public string engine;
        public string wheel;
		public string suspension;
		public string panelKit;
        public float handling;
        public float maxHandling;
		public string[] availablePanelKits;  // panel kits available for this vehicle
        public string[] availableWheels;  // wheels available for this vehicle
		public string[] availableEngines;  // engines available for this vehicle
		public override string UpgradeCategory  { get { return "Handling"; } }
    }

    // Car bodies
    [System.Serializable]
    public class Body : Part
    {
        public float scale;
		public float density = 0.7f;
		public float wheelBase = 3.9f;
        public float ballastDensity = 3;
        public float ballastHeight = -1;
		public List<Panel> panels;
		public Vector2 pos = Vector2.zero;
		public Vector2 enginePos = new Vector2(2.2f, 0.6f); 
		public Vector2 headPos = new Vector2(-0.2f, 1.3f); 
		public Vector2 interiorPos = new Vector2(0f, 0f); 
    }

    // Wheels
    [System.Serializable]
    public class Wheel : Part
    {
        public float radius = 0.8f;
        public float grip = 2f;
        public float maxGrip = 2f;
        public float density = 0.5f;
        public override string UpgradeCategory  { get { return "Grip"; } }
    }

    // Suspension kits
    [System.Serializable]
    public class Suspension : Part
    {
        public float rideHeight;
        public float travel;
        public float damping;
        public float rebound;
    }

    // Engines
    [System.Serializable]
    public class Engine : Part
    {
        public float torque;
        public float maxTorque;
        public float speed;
        public float maxSpeed;
        public override string UpgradeCategory  { get { return "Power"; } }
    }

	// Driver's Head
	[System.Serializable]
	public class DriverHead : Part
	{
		public float size;
		public float spring;
		public float density;
		public float scale = 17;
	}

	// Panel Kit
	[System.Serializable]
	public class PanelKit : Part
	{
	}
}
