namespace NetworkPrediction
{
	public class RollingAverage
	{
	    private float[] sampleValues;           
	    private int sampleCount;                
	    private float valueSum;                 

	    private int currentPosition;

	    public RollingAverage(int sampleCount)
	    {
	        this.sampleValues = new float[sampleCount];
	    }

	    public void AddValue(float newValue)
	    {
	        // Remove oldest sample from the sum
	        valueSum -= this.sampleValues[this.currentPosition];

	        // Add new value in its place
			valueSum += newValue;
	        this.sampleValues[this.currentPosition] = newValue;

	        // Increment the circular buffer position
	        ++this.currentPosition;

	        // Keep track of the proper sample count throughout the initial fill-up of the buffer
	        if (this.currentPosition > this.sampleCount)
	        {
	            this.sampleCount = this.currentPosition;
	        }

	        if (this.currentPosition >= this.sampleValues.Length)
	        {
	            this.currentPosition = 0;

	            // Recalculate average
	            valueSum = 0;
	            foreach (float v in this.sampleValues)
	            {
	                valueSum += v;
	            }
	        }
	    }

	    public float AverageValue
	    {
	        get {	        
				if (sampleCount == 0) return 0f; 
				return valueSum / sampleCount; 
			}
	    }
	};
}
