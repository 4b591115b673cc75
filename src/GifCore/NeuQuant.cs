/*
 * Reduces an array of colours to a palette of maxColors entries by training a one-dimensional
 * self-organising network, then answers nearest-palette lookups. Process runs the steps in order:
 * Learn moves neurons toward sampled pixels, Unbiasnet drops the fixed-point fraction and records
 * each neuron's position, inxbuild sorts neurons by slot 1 and fills netindex, and ColorMap emits
 * the palette. Map reads the sorted network and netindex, so it only gives palette indexes after
 * Process. The network, freq, bias and radpower arrays are mutable state that these steps share.
 */
#region Using Directives

using SimpleGif.Data;

#endregion

namespace SimpleGif.GifCore
{
    public class NeuQuant
    {
        //网络大小，默认256
        private readonly int netsize;

        /// <summary>
        /// Learn walks the image with a step of 3 times the first of these primes that does not
        /// divide imagelen.
        /// </summary>
        private static readonly int prime1 = 0x1F3;
        private static readonly int prime2 = 0x1EB;
        private static readonly int prime3 = 0x1E7;
        private static readonly int prime4 = 0x1F7;
        /// <summary>
        /// With fewer than 1509 pixels (3*503), Learn trains on every pixel in sequence with a step
        /// of 3.
        /// </summary>
        private static readonly int minpicturebytes = 3*prime4;
        /// <summary>
        /// During learning, neuron colours carry 4 fractional bits, so a byte value of 255 is
        /// stored as 4080.
        /// </summary>
        private static readonly int netbiasshift = 0x04;
        /// <summary>
        /// Learning is split into 100 stages, and alpha and radius shrink after each one.
        /// </summary>
        private static readonly int ncycles = 0x64;
        /// <summary>
        /// freq and bias use 16-bit fixed point: beta is 65536&gt;&gt;10 = 64, the frequency a
        /// winner gains, and betagamma is 65536, the bias a winner loses.
        /// </summary>
        private static readonly int intbiasshift = 0x10;
        private static readonly int intbias = 1 << intbiasshift;
        private static readonly int gammashift = 0x0A;
        private static readonly int gamma = 1 << gammashift;
        private static readonly int betashift = 0x0A;
        private static readonly int beta = intbias >> betashift;
        private static readonly int betagamma = intbias << (gammashift - betashift);
        /// <summary>
        /// Taken from the default netsize, 256/8 = 32 neurons, stored with 6 fractional bits.
        /// maxColors does not change it.
        /// </summary>
        private static readonly int initrad = 0x100 >> 3;
        /// <summary>
        /// radius keeps 6 fractional bits, so initradius is 32*64 = 2048, and rad is
        /// radius&gt;&gt;6.
        /// </summary>
        private static readonly int radiusbiasshift = 0x06;
        private static readonly int radiusbias = 1 << radiusbiasshift;
        private static readonly int initradius = initrad*radiusbias;
        /// <summary>
        /// Each stage cuts radius by radius/30; e.g. 2048 becomes 2048-68 = 1980.
        /// </summary>
        private static readonly int radiusdec = 0x1E;
        private static readonly int alphabiasshift = 0x0A;
        /// <summary>
        /// A learning rate of 1.0 in 10-bit fixed point: with alpha equal to initalpha, Altersingle
        /// moves a neuron fully onto its target.
        /// </summary>
        private static readonly int initalpha = 1 << alphabiasshift;
        private static readonly int radbiasshift = 0x08;
        /// <summary>
        /// radpower values carry both the alpha and the 256 radial scales, so neighbour moves
        /// divide by 2^18 = 262144.
        /// </summary>
        private static readonly int radbias = 1 << radbiasshift;
        private static readonly int alpharadbshift = alphabiasshift + radbiasshift;
        private static readonly int alpharadbias = 1 << alpharadbshift;
        private readonly Color32[] _image;
        /// <summary>
        /// Per-neuron handicap that Contest subtracts from distance, so neurons that rarely win
        /// gain ground over time.
        /// </summary>
        private readonly int[] bias;
        private readonly int[][] network;
        /// <summary>
        /// Per-neuron estimate of how often the neuron wins, aged on every Contest call.
        /// </summary>
        private readonly int[] freq;
        private readonly int imagelen;
        /// <summary>
        /// For each slot-1 value 0..255, the sorted-network position where Map starts its search.
        /// </summary>
        private readonly int[] netindex = new int[0x100];
        /// <summary>
        /// Sampling factor: the count of training steps is imagelen/(3*sample).
        /// </summary>
        private int sample;

        /// <summary>
        /// netsize is maxColors for this instance alone. Neurons start spread along the grey
        /// diagonal, and each gets an equal share of freq.
        /// </summary>
        public NeuQuant(Color32[] thepic, int len, int sample, int maxColors = 0x100)
        {
            // Neuron i starts at i*4096/netsize in all three slots; with 256 neurons, neuron 128
            // starts at 2048, which is byte 128 with 4 fractional bits, and every freq starts at
            // 65536/256 = 256.
            netsize = maxColors;
            bias = new int[netsize];
            freq = new int[netsize];
            _image = thepic;
            imagelen = len;
            this.sample = sample;
            network = new int[netsize][];
            for (var i = 0; i < netsize; i++)
            {
                network[i] = new int[4];
                var p = network[i];
                p[0] = p[1] = p[2] = (i << (netbiasshift + 8))/netsize;
                freq[i] = intbias/netsize;
                bias[i] = 0;
            }
        }

        private byte[] ColorMap()
        {
            // After Unbiasnet and inxbuild, slot 3 holds each neuron's position before sorting;
            // index inverts that, so the palette lists colours in pre-sort order, which matches
            // the values Map returns.
            var unbiasresult = new byte[3*netsize];
            var index = new int[netsize];
            for (var i = 0; i < netsize; i++)
            {
                index[network[i][3]] = i;
                /* record map i */
            }
            var offset = 0;
            // Three bytes per entry, written in slot order 0, 1, 2.
            for (var i = 0; i < netsize; i++)
            {
                var j = index[i];
                unbiasresult[offset++] = (byte) network[j][0];
                unbiasresult[offset++] = (byte) network[j][1];
                unbiasresult[offset++] = (byte) network[j][2];
            }
            return unbiasresult;
        }

        /// <summary>
        /// For each position, finds the smallest slot 1 in the rest of the network and swaps all
        /// four slots into place, then closes runs of equal slot-1 values into netindex.
        /// </summary>
        private void inxbuild()
        {
            /* insertion sort of network and building of netindex[0..255] (to do after unbias) */
            var previouscol = 0;
            var startpos = 0;
            var maxnetpos = netsize - 1;
            var i = 0;
            var j = 0;
            for (i = 0; i < netsize; i++)
            {
                var p = network[i];
                var smallpos = i;
                var smallval = p[1];
                /* index on g */
                /* find smallest in i..netsize-1 */
                for (j = i + 1; j < netsize; j++)
                {
                    var q = network[j];
                    if (q[1] < smallval)
                    {
                        /* index on g */
                        smallpos = j;
                        smallval = q[1];
                        /* index on g */
                    }
                }
                var q1 = network[smallpos];
                /* swap p (i) and q (smallpos) entries */
                if (i != smallpos)
                {
                    j = q1[0];
                    q1[0] = p[0];
                    p[0] = j;
                    j = q1[1];
                    q1[1] = p[1];
                    p[1] = j;
                    j = q1[2];
                    q1[2] = p[2];
                    p[2] = j;
                    j = q1[3];
                    q1[3] = p[3];
                    p[3] = j;
                }
                /* smallval entry is now in position i */
                if (smallval != previouscol)
                {
                    // When a run ends, netindex for its value is the run's midpoint, and values
                    // with no neuron point to i, the start of the new run; e.g. value 10 at
                    // positions 0..2 then 14 at 3 gives netindex[10] = 1 and netindex[11..13] = 3.
                    netindex[previouscol] = (startpos + i)>>1;
                    for (j = previouscol + 1; j < smallval; j++)
                        netindex[j] = i;
                    previouscol = smallval;
                    startpos = i;
                }
            }
            // The last run's midpoint uses the final position, and every value above it maps to
            // the last neuron.
            netindex[previouscol] = (startpos + maxnetpos)>>1;
            for (j = previouscol + 1; j < 0x100; j++)
                netindex[j] = maxnetpos;
        }

        /// <summary>
        /// Each training step finds a winning neuron with Contest, pulls it toward the pixel by
        /// alpha, and pulls neighbours within rad by the radpower falloff.
        /// </summary>
        private void Learn()
        {
            /*
		*      Main Learning Loop
		*      ------------------
		*/
            if (imagelen < minpicturebytes)
                sample = 1;
            // A larger sample factor slows alpha's decay; sample 10 gives alphadec 33, so each
            // stage removes alpha/33.
            alphadec = 30 + (sample - 1)/3;
            int i, j;
            int rad, step, delta, samplepixels, pix, lim, alpha, b, g, r;
            pix = 0;
            lim = imagelen;
            // e.g. 30000 pixels with sample 10 give 1000 training steps and delta 10, so alpha and
            // radius shrink every 10 steps.
            samplepixels = imagelen/(3*sample);
            delta = samplepixels/ncycles;
            alpha = initalpha;
            var radius = initradius;
            // The first rad is 2048>>6 = 32; a rad of 1 or less disables neighbour updates.
            rad = radius >> radiusbiasshift;
            if (rad <= 1)
                rad = 0;
            // radpower[i] = alpha*((rad^2-i^2)*256/rad^2); for rad 32, alpha 1024 and i = 0 this
            // is 262144, and it falls toward 0 as i nears rad.
            for (i = 0; i < rad; i++)
                radpower[i] = alpha*(((rad*rad - i*i)*radbias)/(rad*rad));
            if (imagelen < minpicturebytes)
                step = 3;
            else if (imagelen%prime1 != 0)
                step = 3*prime1;
            else if (imagelen%prime2 != 0)
                step = 3*prime2;
            else if (imagelen%prime3 != 0)
                step = 3*prime3;
            else
                step = 3*prime4;
            for (i = 0; i < samplepixels;)
            {
                // Only red, green and blue train the network, shifted into the 4-bit fixed point;
                // the pixel's alpha is ignored.
                r = _image[pix].r << netbiasshift;
                g = _image[pix].g << netbiasshift;
                b = _image[pix].b << netbiasshift;
                j = Contest(r, g, b);
                Altersingle(alpha, j, r, g, b);
                if (rad != 0)
                    Alterneigh(rad, j, r, g, b);
                // alter neighbours
                pix += step;
                // Past the end, the position wraps by subtracting imagelen, so sampling continues
                // from near the start.
                if (pix >= lim)
                    pix -= imagelen;
                i++;
                // Fewer than 100 training steps leave delta at 0; raising it to 1 avoids dividing
                // by zero and shrinks alpha and radius every step.
                if (delta == 0)
                    delta = 1;
                if (i%delta == 0)
                {
                    alpha -= alpha/alphadec;
                    radius -= radius/radiusdec;
                    rad = radius >> radiusbiasshift;
                    if (rad <= 1)
                        rad = 0;
                    for (j = 0; j < rad; j++)
                        radpower[j] = alpha*(((rad*rad - j*j)*radbias)/(rad*rad));
                }
            }
        }

        /// <summary>
        /// Finds the neuron with the smallest sum of absolute slot differences by searching outward
        /// in both directions from netindex[g] in the slot-1-sorted network, and returns its slot
        /// 3, the palette index from ColorMap.
        /// </summary>
        public int Map(int b, int g, int r)
        {
            var bestd = 1000; /* biggest possible dist is 256*3 */
            var best = -1;
            var i = netindex[g];
            /* index on g */
            var j = i - 1;
            /* start at netindex[g] and work outwards */
            while (i < netsize || j >= 0)
            {
                if (i < netsize)
                {
                    var p = network[i];
                    var dist = p[1] - g;
                    /* inx key */
                    if (dist >= bestd)
                        i = netsize; /* stop iter */
                    else
                    {
                        i++;
                        if (dist < 0)
                            dist = -dist;
                        // Partial sums are checked against bestd before the next slot is added, so
                        // poor candidates drop out early.
                        var a = p[0] - b;
                        if (a < 0)
                            a = -a;
                        dist += a;
                        if (dist < bestd)
                        {
                            a = p[2] - r;
                            if (a < 0)
                                a = -a;
                            dist += a;
                            if (dist < bestd)
                            {
                                bestd = dist;
                                best = p[3];
                            }
                        }
                    }
                }
                if (j >= 0)
                {
                    var p = network[j];
                    var dist = g - p[1];
                    /* inx key - reverse dif */
                    if (dist >= bestd)
                        j = -1; /* stop iter */
                    else
                    {
                        j--;
                        if (dist < 0)
                            dist = -dist;
                        var a = p[0] - b;
                        if (a < 0)
                            a = -a;
                        dist += a;
                        if (dist < bestd)
                        {
                            a = p[2] - r;
                            if (a < 0)
                                a = -a;
                            dist += a;
                            if (dist < bestd)
                            {
                                bestd = dist;
                                best = p[3];
                            }
                        }
                    }
                }
            }
            return best;
        }

        public byte[] Process()
        {
            // Order matters: inxbuild needs the byte values and slot-3 positions that Unbiasnet
            // writes, and ColorMap needs the slot-3 positions and the sorted order.
            Learn();
            Unbiasnet();
            inxbuild();
            return ColorMap();
        }

        private void Unbiasnet()
        {
            /* unbias network to give byte values 0..255 and record position i to prepare for sort */
            for (var i = 0; i < netsize; i++)
            {
                // Shifting out the 4 fractional bits truncates; e.g. 4095 becomes 255.
                network[i][0] >>= netbiasshift;
                network[i][1] >>= netbiasshift;
                network[i][2] >>= netbiasshift;
                network[i][3] = i;
            }
        }

        private void Altersingle(int alpha, int i, int b, int g, int r)
        {
            /* Move neuron i towards biased (b,g,r) by factor alpha */
            var n = network[i];
            // Alpha 512 moves a neuron half way to the target; e.g. 1000 toward 2000 becomes 1000
            // + 512*1000/1024 = 1500.
            n[0] -= (alpha*(n[0] - b))/initalpha;
            n[1] -= (alpha*(n[1] - g))/initalpha;
            n[2] -= (alpha*(n[2] - r))/initalpha;
        }

        private void Alterneigh(int rad, int i, int b, int g, int r)
        {
            /*
		     * Move adjacent neurons by precomputed alpha*(1-((i-j)^2/[r]^2)) in radpower[|i-j|]
		     */
            var lo = i - rad;
            // lo is clamped to -1 and hi to netsize, so updates reach neuron 0 and the last neuron
            // but no further; e.g. i=2 with rad 5 updates neurons 1 and 0 below.
            if (lo < -1)
                lo = -1;
            var hi = i + rad;
            if (hi > netsize)
                hi = netsize;
            var j = i + 1;
            var k = i - 1;
            var m = 1;
            int[] p;
            int[] q;
            // Neurons above and below i move in step, with radpower[m] for distance m, so nearer
            // neighbours move more.
            while (j < hi || k > lo)
            {
                var a = radpower[m++];
                if (j < hi)
                {
                    p = network[j++];
                    p[0] -= (a*(p[0] - b))/alpharadbias;
                    p[1] -= (a*(p[1] - g))/alpharadbias;
                    p[2] -= (a*(p[2] - r))/alpharadbias;
                }
                if (k > lo)
                {
                    q = network[k--];
                    q[0] -= (a*(q[0] - b))/alpharadbias;
                    q[1] -= (a*(q[1] - g))/alpharadbias;
                    q[2] -= (a*(q[2] - r))/alpharadbias;
                }
            }
        }

        /// <summary>
        /// Scans every neuron, tracking the nearest by plain distance and the nearest after
        /// subtracting bias, and ages each neuron's freq by 1/1024 while raising its bias by that
        /// amount. The plain winner then gains freq and loses bias, making frequent winners less
        /// likely to win the biased contest. The biased winner is returned.
        /// </summary>
        private int Contest(int b, int g, int r)
        {
            /*
		    * Search for biased BGR values
		    * ----------------------------
		    */
            var bestd = int.MaxValue;
            var bestbiasd = bestd;
            var bestpos = -1;
            var bestbiaspos = bestpos;
            for (var i = 0; i < netsize; i++)
            {
                var n = network[i];
                var a = n[0] - b;
                if (a < 0)
                    a = -a;
                var c = n[1] - g;
                if (c < 0)
                    c = -c;
                a += c;
                c = n[2] - r;
                if (c < 0)
                    c = -c;
                a += c;
                if (a < bestd)
                {
                    bestd = a;
                    bestpos = i;
                }
                // bias is in 16-bit fixed point, so shifting right by 12 brings it to the
                // distance's 4-bit scale.
                var j = a - (bias[i] >> (intbiasshift - netbiasshift));
                if (j < bestbiasd)
                {
                    bestbiasd = j;
                    bestbiaspos = i;
                }
                var betafreq = freq[i] >> betashift;
                freq[i] -= betafreq;
                bias[i] += betafreq << gammashift;
            }
            freq[bestpos] += beta;
            bias[bestpos] -= betagamma;
            return bestbiaspos;
        }

        /// <summary>
        /// Set at the start of each Learn from the sampling factor.
        /// </summary>
        private int alphadec;

        /// <summary>
        /// Indexed by neighbour distance; Learn fills only indices below the current rad, which
        /// starts at 32.
        /// </summary>
        private readonly int[] radpower = new int[initrad];
    }
}
