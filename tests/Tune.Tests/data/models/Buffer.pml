/* Two processes pass numbers through a buffered channel. */
chan queue = [2] of { byte };

active proctype Producer()
{
    byte i = 0;
    do
    :: i < 3 -> queue!i; i++
    :: else -> break
    od
}

active proctype Consumer()
{
    byte v, n = 0;
end:
    do
    :: queue?v -> assert(v == n); n++
    od
}
