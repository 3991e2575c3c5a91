#!/bin/sh
# Stand-in for the TransServer's stop script: ends every process tagged with
# ELY_ATS_PROCESS_UNIQUE_KEY.
grep -lz '^ELY_ATS_PROCESS_UNIQUE_KEY=' /proc/[0-9]*/environ 2>/dev/null | cut -d/ -f3 | xargs -r kill
