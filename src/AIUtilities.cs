/// <summary>
/// Holds 2D geometry helpers and the code that schedules, starts, stops and updates an AI unit's
/// behavior. The geometry keeps a target point on a rectangle. ClampPointOnRectangle first nudges
/// the origin inside the box with NormalizePointInsideBox. It then finds the first box edge that
/// the segment from origin to target crosses, and projects the target onto that edge with
/// GetClosePointOnLine. For behaviors, RequestBehavior queues one delayed request, and
/// ProcessPendingBehavior starts it once its time is due. StartBehavior stops the current behavior
/// before installing the next, and UpdateBehavior reports when a behavior has finished.
/// </summary>
public class AIUtilities {
	
	/////// MATH ////////////////////////////////////////////////////////////////
	public void GetClosePointOnLine(ref float outPosX, ref float outPosY, float inPosX, float inPosY, 
	                                       float firstPointX, float firstPointY, float secondPointX, float secondPointY)
	{
		float vtx = inPosX - firstPointX;
		float vty = inPosY - firstPointY;
		float vsx = secondPointX - firstPointX;
		float vsy = secondPointY - firstPointY;
		
		// This is the squared length of the segment, so dividing the dot product by it gives the
		// projection parameter t, where 0 is the first point and 1 is the second.
		float vsLen = vsx*vsx + vsy*vsy;
		
		float dotprod = vtx * vsx + vty * vsy;
		
		float vsDotProd = dotprod / vsLen;
		
		//normalize the max is the segment
		if (vsDotProd > 1.0f)
			vsDotProd = 1.0f;
		else if (vsDotProd < 0.0f)
			vsDotProd = 0.0f;
		
		// Example: for the segment (0,0)-(10,0) and the point (15,3), t = 150/100 = 1.5, which is
		// clamped to 1, so the result is (10,0).
		outPosX = firstPointX + vsx * vsDotProd;
		outPosY = firstPointY + vsy * vsDotProd;
	}
	
	
	public void NormalizePointInsideBox(ref float posX, ref float posY, 
	                                           float minX, float maxX, 
	                                           float minY, float maxY)
	{
		// Each coordinate is pushed at least 0.001 inside its bounds, so a point exactly on an
		// edge (posX = minX = 0) becomes 0.001. This keeps the clamp's origin strictly inside the
		// box.
		if (posX-0.001f <= minX)
			posX = minX + 0.001f;
		else if (posX+0.001f >= maxX)
			posX = maxX - 0.001f;
		
		if (posY-0.001f <= minY)
			posY = minY + 0.001f;
		else if (posY+0.001f >= maxY)
			posY = maxY - 0.001f;
	}
	
	public void ClampPointOnRectangle(ref float outPosX, ref float outPosY, 
	                                         float inPosX, float inPosY, 
	                                         float originX, float originY,
	                                         float minX, float maxX, 
	                                         float minY, float maxY)
	{
		//tryed to optimize as possible
		
		//no need to clamp
		if (inPosX > minX && inPosX < maxX && inPosY > minY && inPosY < maxY)
			return;
		
		//trying to find a valid path:
		//find a point on the box contour checking every edge
		
		float p1x=0f, p1y=0f, p2x=0f, p2y=0f;
		// The origin is a by-value copy, so nudging it here does not change the caller's value.
		NormalizePointInsideBox(ref originX, ref originY, minX, maxX, minY, maxY);
		
		float intersX = inPosX, intersY = inPosY;
		
		int i;
		bool foundValid = false;
		
		// The edges are tested in this order: left (x=minX), bottom (y=minY), right (x=maxX), top
		// (y=maxY). The loop stops at the first edge crossed, and p1/p2 keep that edge for the
		// projection below.
		for (i = 0; i < 4; ++i)
		{
			if (i==0)
			{
				//leftbottom - lefttop
				p1x = minX; p1y = maxY;
				p2x = minX; p2y = minY;
			}
			else if (i == 1)
			{
				//rightbottom - leftbottom
				p1x = minX; p1y = minY;
				p2x = maxX; p2y = minY;
			}
			else if (i == 2)
			{
				//righttop - rightbottom
				p1x = maxX; p1y = minY;
				p2x = maxX; p2y = maxY;
			}
			else
			{
				//lefttop - righttop
				p1x = maxX;	p1y = maxY;
				p2x = minX; p2y = maxY;
			}
			
			// r is the position along origin-to-target and s is the position along the edge. A
			// zero denom means the two lines are parallel, so that edge is skipped. Example: box
			// 0..10, origin (5,5), target (15,5): the bottom edge gives denom 0, and the right
			// edge gives r = s = 0.5, an intersection at (10,5).
			float denom = (inPosY - originY)*(p2x - p1x) - (inPosX - originX)*(p2y - p1y);
			float nume_r = (inPosX - originX)*(p1y - originY) - (inPosY - originY)*(p1x - originX); 
			float nume_s = (p2x - p1x)*(p1y - originY) - (p2y - p1y)*(p1x - originX);
			
			if (denom != 0) 
			{
				float r = nume_r / denom;
				float s = nume_s / denom;
				
				//intersection with the box edge
				if (s >= 0.0f && s <= 1.0f && r >= 0.0f && r <= 1.0f)
				{
					intersX = p1x + s * (p2x - p1x);
					intersY = p1y + s * (p2y - p1y);
					foundValid = true;
					break;
				}
			}
		}
		
		// The target, not the intersection, is projected onto the crossed edge, so for (15,5) the
		// output is (10,5). If no edge is crossed, the output is the unchanged target.
		if (foundValid)
			GetClosePointOnLine(ref outPosX, ref outPosY, inPosX, inPosY, p1x, p1y, p2x, p2y);
		else
		{
			outPosX = intersX;
			outPosY = intersY;
		}
	}
	
	
	
	
	///// BEHAVIOR UTILITIES /////////////////////////////////////////////////////
	public void StopBehavior(AIProcessData aiData)
	{
		if (aiData.Sync_Behavior != null)
			aiData.Sync_Behavior.Stop(aiData);
		
		aiData.services = null;
	}
	
	public void RequestBehavior(AIProcessData aiData, float clockTime, AI_Behavior behavior, 
	                                   string[] args, AIServices services, bool forceNow)
	{
		// Only one request is held at a time. A later call is ignored while a request is pending,
		// unless forceNow overwrites it.
		if (aiData.Intern_BehaviorRequest == null || forceNow)
		{
			aiData.Intern_BehaviorRequestTime = clockTime + aiData.Intern_ProcessDelay;
			
			aiData.Intern_BehaviorRequest = behavior;
			aiData.Intern_BehaviorRequestArgs = args;
			aiData.Intern_BehaviorRequestServices = services;
		}
	}
	
	public bool ProcessPendingBehavior(AIProcessData aiData, float clockTime)
	{
		// Returns true while a request is still waiting. Once it is due, the request is started
		// with its scheduled time rather than the current clock, its fields are cleared, and the
		// method returns false.
		if (aiData.Intern_BehaviorRequest != null)
		{
			//request timed out. execute request
			if (clockTime >= aiData.Intern_BehaviorRequestTime)
			{
				StartBehavior(aiData, aiData.Intern_BehaviorRequestTime, aiData.Intern_BehaviorRequest, aiData.Intern_BehaviorRequestArgs, aiData.Intern_BehaviorRequestServices);
				aiData.Intern_BehaviorRequest = null;
				aiData.Intern_BehaviorRequestArgs = null;
				aiData.Intern_BehaviorRequestServices = null;
			}
			else
				return true;
		}
		
		return false;
	}
	
	public void StartBehavior(AIProcessData aiData, float clockTime, AI_Behavior behavior, 
	                                 string[] args, AIServices services)
	{
		//restore speedFactor before ending previous behavior, so it can be used by the new behavior
		if (aiData.Intern_PendingSpeedFactor >= 0f)
		{
			aiData.Sync_SpeedFactor = aiData.Intern_PendingSpeedFactor;
			aiData.Intern_AnimSpeed = aiData.Intern_PendingSpeedFactor;
			aiData.Intern_PendingSpeedFactor = -1f;
		}
		
		StopBehavior(aiData);
		
		aiData.Sync_Behavior = behavior;
		// A new empty AIServices is used when none is given, so behaviors can call services
		// without a null check.
		aiData.services = services != null ? services : new AIServices();
		
		//call start behavior only if a behavior was set. Can set a null behavior to idle the enemy
		if (behavior != null)
			behavior.Start(aiData, clockTime, args);

		LogFacade.debug(LogFacade.Context.AIUtilities, "StartBehavior now=" + clockTime + " changing to behavior=" + aiData.Sync_Behavior + 
		                                               " posX=" + aiData.Sync_PosX + " posY=" + aiData.Sync_PosY);
	}
	
	public bool UpdateBehavior(AIProcessData aiData, float clockTime)
	{
		if (aiData.Sync_Behavior == null)
			return false;
		
		// This is true when the behavior's Update returned false, meaning it has ended. It is
		// false when no behavior is set or the behavior is still running.
		bool wasStopped = !aiData.Sync_Behavior.Update(aiData, clockTime);
		
		return wasStopped;
	}
}
