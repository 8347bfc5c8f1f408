#!/bin/bash
# The directory server that stands in for Active Directory: OpenLDAP slapd from
# Debian, with the base of the domain example.test and its admin. Sets it up on first use and starts
# it when it is not running; running it again changes nothing. Entries below the base (units, users)
# are the tests' and tries' own.
# Settings: NORVELOR_LDAP_DIR (data, kept outside the repository), NORVELOR_LDAP_PORT, and the
# admin cn=admin,dc=example,dc=test with the password NORVELOR_LDAP_PASSWORD.
set -e
DIR=${NORVELOR_LDAP_DIR:-/tmp/norvelor-slapd}
PORT=${NORVELOR_LDAP_PORT:-3389}
PASSWORD=${NORVELOR_LDAP_PASSWORD:-adminpw}
BASE=dc=example,dc=test
URL=ldap://127.0.0.1:$PORT/

ldapsearch -x -H "$URL" -b "$BASE" -s base dn >/dev/null 2>&1 && exit 0

if [ ! -f "$DIR/slapd.conf" ]; then
    mkdir -p "$DIR/db"
    cat > "$DIR/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
# Active Directory finds units by (objectCategory=organizationalUnit); a unit that carries this
# attribute (objectClass extensibleObject) is found the same way here.
attributetype ( 1.2.840.113556.1.4.782 NAME 'objectCategory' EQUALITY caseIgnoreMatch
    SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 SINGLE-VALUE )
pidfile $DIR/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix "$BASE"
rootdn "cn=admin,$BASE"
rootpw $(slappasswd -s "$PASSWORD")
directory $DIR/db
index objectClass,uid,cn,mail,displayName,entryUUID eq
access to attrs=userPassword by self write by anonymous auth by * none
access to * by * read
CONF
    slapadd -f "$DIR/slapd.conf" <<LDIF
dn: $BASE
objectClass: dcObject
objectClass: organization
o: example.test
dc: example

dn: cn=admin,$BASE
objectClass: organizationalRole
cn: admin
LDIF
fi

slapd -f "$DIR/slapd.conf" -h "$URL"
for i in $(seq 30); do
    ldapsearch -x -H "$URL" -b "$BASE" -s base dn >/dev/null 2>&1 && exit 0
    sleep 0.2
done
echo "slapd did not start on $URL" >&2
exit 1
